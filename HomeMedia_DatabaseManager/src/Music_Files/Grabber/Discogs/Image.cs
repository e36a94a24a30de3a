using System.Runtime.Serialization;

namespace HomeMedia_DatabaseManager.Music_Files.Grabber.Discogs
{
    /// <summary>
    /// Maps one image of a JSON artist or release record: the full-size and the 150 pixel
    /// address.
    /// </summary>
    [DataContract]
    class Image
    {
        [DataMember(Name = "uri")]
        public string OriginalUrl { get; set; }
        [DataMember(Name = "uri150")]
        public string ThumbUrl { get; set; }
    }
}
