using System.Collections.Generic;
using System.Collections.Specialized;

namespace HomeMedia_DatabaseManager.Music_Files.Grabber
{
    /// <summary>
    /// An artist as Discogs knows it, with the titles of its releases. Posters and Posters_Small
    /// hold the full-size and thumbnail addresses of the same images, index for index.
    /// </summary>
    public class OnlineArtist
    {
        public string Name { get; set; }
        public StringCollection Posters { get; set; }
        public StringCollection Posters_Small { get; set; }
        public List<OnlineAlbum> Releases { get; set; }

        /// <summary>
        /// Collections start empty rather than null.
        /// </summary>
        public OnlineArtist()
        {
            Posters = new StringCollection();
            Posters_Small = new StringCollection();
            Releases = new List<OnlineAlbum>();
        }
    }
}
