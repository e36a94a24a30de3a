namespace HomeMedia_DatabaseManager.Series_Files.Grabber
{
    /// <summary>
    /// An episode of TheTVDB. Its public properties are the columns of the SeriesGrabberDialog.
    /// </summary>
    public class OnlineEpisode
    {
        public int EpisodeNumber     { get; set; }
        public string EpisodeName    { get; set; }
        public int SeasonNumber      { get; set; }
        public string Overview       { get; set; }
        /// <summary>
        /// Set only for an episode read with its series (TheTVDB.GetSeries(int)).
        /// </summary>
        public OnlineSeries Series   { get; set; }
        public int EpisodeId         { get; set; }
        public string BannerPath     { get; set; }

        public OnlineEpisode()
        {
        }

        /// <summary>
        /// An episode known by id only, to look it up in a list.
        /// </summary>
        public OnlineEpisode(int episodeId)
        {
            EpisodeId = episodeId;
        }

        public override bool Equals(object obj)
        {
            return obj is OnlineEpisode && (obj as OnlineEpisode).EpisodeId == EpisodeId;
        }

        public override int GetHashCode()
        {
            return EpisodeId;
        }
    }
}
