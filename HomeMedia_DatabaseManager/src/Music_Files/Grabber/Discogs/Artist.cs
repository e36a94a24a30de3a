/*
 * Maps an artist record from the Discogs service onto properties, using data-contract member names
 * such as name, id, images and releases_url. A nested type holds a list of releases.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace HomeMedia_DatabaseManager.Music_Files.Grabber.Discogs
{
    [DataContract]
    class Artist
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }
        [DataMember(Name = "id")]
        public int Id { get; set; }
        [DataMember(Name="images")]
        public List<Image>Images{ get; set; }
        /// <summary>
        /// Only the URL string is stored here; the nested ArtistReleases type has a matching
        /// releases member.
        /// </summary>
        [DataMember(Name="releases_url")]
        public string ReleasesUrl{ get; set; }

        [DataContract]
        public class ArtistReleases
        {
            [DataMember(Name = "releases")]
            public List<Release> Releases { get; set; }

            /// <summary>
            /// Objects created with new start with an empty list instead of null.
            /// </summary>
            public ArtistReleases()
            {
                Releases = new List<Release>();
            }
        }

        /// <summary>
        /// Gives newly constructed artists an empty image list instead of null.
        /// </summary>
        public Artist()
        {
            Images = new List<Image>();
        }
    }
}
