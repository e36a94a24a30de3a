/*
 * Holds one season fetched online, with its id, number, banner and thumbnail strings and episodes;
 * equality matches by season number, or by online id against a stored Season.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

using HomeMedia_Main.Series_Files.DatabaseObjects;

namespace HomeMedia_DatabaseManager.Series_Files.Grabber
{
    public class OnlineSeason
    {
        public int SeasonId          { get; set; }
        public int Number            { get; set; }
        public StringCollection    Banner { get; set; }
        public StringCollection    Banner_Thumbs { get; set; }
        public List<OnlineEpisode> Episodes { get; set; }

        /// <summary>
        /// Both constructors create empty collections, so banners and episodes can be added without
        /// null checks; this one leaves Number and SeasonId at zero.
        /// </summary>
        public OnlineSeason() 
        {
            Banner = new StringCollection();
            Banner_Thumbs = new StringCollection();
            Episodes = new List<OnlineEpisode>();
        }
        public OnlineSeason(int number)
        {
            Number = number;
            Banner = new StringCollection();
            Banner_Thumbs = new StringCollection();
            Episodes = new List<OnlineEpisode>();
        }

        /// <summary>
        /// An OnlineSeason, int or string is matched on Number, but a Season is matched by
        /// comparing its OnlineId with SeasonId.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is OnlineSeason)
            {
                int number = (obj as OnlineSeason).Number;
                return number.Equals(Number);
            }
            else if (obj is string)
            {
                // The text must match exactly, so season 3 equals "3" but not "03".
                return obj.ToString().Equals(Number.ToString());
            }
            else if (obj is int)
            {
                return obj.Equals(Number);
            }
            else if (obj is Season)
            {
                return (obj as Season).OnlineId.Equals(SeasonId);
            }
            else
            {
                return base.Equals(obj);
            }
        }

        /// <summary>
        /// Hashing Number agrees with season-to-season equality.
        /// </summary>
        public override int GetHashCode()
        {
            return Number.GetHashCode();
        }
    }
}
