using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace HomeMedia_DatabaseManager.Series_Files.Grabber
{
    /// <summary>
    /// A series of TheTVDB: a search hit (id, name, language, overview), an entry of the update
    /// list (id only) or a whole series read from its zip (seasons, episodes and images).
    /// </summary>
    public class OnlineSeries : IComparable<OnlineSeries>
    {
        public int SeriesId          { get; set; }
        public string SeriesName     { get; set; }
        /// <summary>
        /// Null until the series was read from TheTVDB (a stored series has no seasons yet).
        /// </summary>
        public string Language       { get; set; }
        public string Overview       { get; set; }
        public bool IsInDB           { get; set; }
        public List<OnlineSeason>  Seasons { get; set; }
        public StringCollection    Banner { get; set; }
        public StringCollection    Banner_Thumbs { get; set; }
        public StringCollection    Poster { get; set; }
        public StringCollection    Poster_Thumbs { get; set; }
        public StringCollection    Fanart { get; set; }
        public StringCollection    Fanart_Thumbs { get; set; }

        /// <summary>
        /// Collections start empty rather than null.
        /// </summary>
        public OnlineSeries()
        {
            Seasons = new List<OnlineSeason>();
            Banner = new StringCollection();
            Banner_Thumbs = new StringCollection();
            Poster = new StringCollection();
            Poster_Thumbs = new StringCollection();
            Fanart = new StringCollection();
            Fanart_Thumbs = new StringCollection();
        }

        /// <summary>
        /// A series known by id and name only, e.g. one of the database.
        /// </summary>
        public OnlineSeries(int seriesId, string seriesName, bool isInDB) : this()
        {
            SeriesId = seriesId;
            SeriesName = seriesName;
            IsInDB = isInDB;
        }

        /// <summary>
        /// Another series matches by id, a text by the name (case ignored).
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is OnlineSeries)
                return (obj as OnlineSeries).SeriesId == SeriesId;
            if (obj is string)
                return string.Equals((string)obj, SeriesName, StringComparison.OrdinalIgnoreCase);
            return false;
        }

        public override int GetHashCode()
        {
            return SeriesId;
        }

        public int CompareTo(OnlineSeries other)
        {
            if (other == null)
                return 1;
            int result = string.Compare(SeriesName, other.SeriesName, StringComparison.CurrentCultureIgnoreCase);
            return result != 0 ? result : SeriesId.CompareTo(other.SeriesId);
        }

        /// <summary>
        /// The name, as the lists show it.
        /// </summary>
        public override string ToString()
        {
            return SeriesName;
        }
    }
}
