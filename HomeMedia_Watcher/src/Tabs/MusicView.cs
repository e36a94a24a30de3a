namespace HomeMedia_Watcher.Tabs
{
    /// <summary>
    /// How the music tab lists the music: by artist (an artist opens its albums) or all albums at
    /// once. Kept as a number in the LAST_USED_MUSIC_VIEW setting.
    /// </summary>
    public enum MusicView
    {
        ArtistView = 0,
        AlbumView = 1
    }
}
