using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace HomeMedia_DatabaseManager.Music_Files.Grabber
{
    /// <summary>
    /// An album as Discogs knows it. Covers and Covers_Small hold the full-size and thumbnail
    /// addresses of the same images, index for index.
    /// </summary>
    public class OnlineAlbum
    {
        public string Title { get; set; }
        public string Genre { get; set; }
        /// <summary>
        /// The release date as Discogs writes it: "1969-09-26", "1969" or empty.
        /// </summary>
        public string Released { get; set; }
        public StringCollection Covers { get; set; }
        public StringCollection Covers_Small { get; set; }
        public List<OnlineTrack> Tracklist { get; set; }

        /// <summary>
        /// The year of Released, 0 when it names none.
        /// </summary>
        public int Year
        {
            get
            {
                int year;
                if (Released != null && Released.Length >= 4 && Int32.TryParse(Released.Substring(0, 4), out year))
                    return year;
                return 0;
            }
        }

        /// <summary>
        /// Collections start empty rather than null.
        /// </summary>
        public OnlineAlbum()
        {
            Covers = new StringCollection();
            Covers_Small = new StringCollection();
            Tracklist = new List<OnlineTrack>();
        }
    }
}
