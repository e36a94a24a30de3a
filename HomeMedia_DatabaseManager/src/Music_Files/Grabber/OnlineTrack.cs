namespace HomeMedia_DatabaseManager.Music_Files.Grabber
{
    /// <summary>
    /// One entry of a release's track list; Position is as Discogs writes it ("A1", "2-05").
    /// </summary>
    public class OnlineTrack
    {
        public string Position { get; set; }
        public string Title { get; set; }
    }
}
