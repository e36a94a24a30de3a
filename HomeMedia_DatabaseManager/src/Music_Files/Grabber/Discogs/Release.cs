using System.Collections.Generic;
using System.Runtime.Serialization;

namespace HomeMedia_DatabaseManager.Music_Files.Grabber.Discogs
{
    /// <summary>
    /// Maps the JSON release record, and the entries of an artist's release list; member names
    /// follow the service's field names. A field the record lacks stays null.
    /// </summary>
    [DataContract]
    class Release
    {
        [DataMember(Name = "title")]
        public string Title { get; set; }
        [DataMember(Name = "released")]
        public string Released { get; set; }
        [DataMember(Name = "genres")]
        public List<string> Genres { get; set; }
        [DataMember(Name = "images")]
        public List<Image> Images { get; set; }
        [DataMember(Name = "tracklist")]
        public List<Track> Tracklist { get; set; }

        [DataContract]
        public class Track
        {
            [DataMember(Name = "position")]
            public string Position { get; set; }
            [DataMember(Name = "title")]
            public string Title { get; set; }
        }
    }
}
