/*
 * Pairs a local title with an online id and online title. Instances compare by title alone,
 * ignoring case, so a MatchMaker also equals a plain string with the same title. The hash code
 * uses the same lower-cased title, which keeps Equals and GetHashCode consistent for dictionaries
 * and sets.
 */
using System;

namespace HomeMedia_DatabaseManager.Settings_Files.Objects
{
    public class MatchMaker
    {
        #region Properties

        public string Title { get; set; }

        public int OnlineId { get; set; }

        public string OnlineTitle { get; set; }
        #endregion

        #region Constructors

        public MatchMaker(string title, int id, string onlineTitle)
        {
            Title = title;
            // A null title becomes empty, so the ToLower calls in Equals and GetHashCode have a
            // string to work on.
            if (Title == null)
                Title = "";
            OnlineId = id;
            OnlineTitle = onlineTitle;
        }

        /// <summary>
        /// Title-only constructor: with no online data given, the id and online title get fixed
        /// defaults.
        /// </summary>
        public MatchMaker(string title)
        {
            Title = title;
            if (Title == null)
                Title = "";
            OnlineId = -1;
            OnlineTitle = "Unknown";
        }
        #endregion

        #region Overrides

        public override bool Equals(object obj)
        {
            // Example: a MatchMaker titled Alien equals one titled ALIEN and the string alien;
            // OnlineId and OnlineTitle are not compared.
            if (obj is MatchMaker)
                return ((MatchMaker)obj).Title.ToLower().Equals(Title.ToLower());
            else if (obj is string)
                return obj.ToString().ToLower().Equals(Title.ToLower());
            // Any other type falls back to object's reference equality.
            return base.Equals(obj);
        }

        /// <summary>
        /// Hashes the lower-cased title, as Equals compares it, so equal-titled objects share a key.
        /// </summary>
        public override int GetHashCode()
        {
            return Title.ToLower().GetHashCode();
        }
        #endregion
    }
}
