/*
 * Looks up album and artist data on the Discogs web API and turns the JSON replies into
 * OnlineAlbum, OnlineArtist and PosterCoverResult objects. Each public method strips punctuation
 * and bracketed text from its inputs with REPLACE_PATTERN, URL-escapes them, and runs one search
 * through Search. It then fetches each chosen hit's ResourceUrl and deserializes it with the
 * shared serializer. Album and artist lookups use only the first hit. The image methods walk up to
 * ten hits and merge all their images, and the artist image methods can add results from
 * Htbackdrops.
 */
using System;
using System.Text.RegularExpressions;
using System.Text;
using System.IO.Compression;
using HomeMedia_Main;
using HomeMedia_Main.logging;
using HomeMedia_DatabaseManager.Music_Files.Grabber.Discogs;


namespace HomeMedia_DatabaseManager.Music_Files.Grabber
{
    public class Discogsv2
    {
        #region fields
        /// <summary>
        /// The address of the Discogs API, from the DISCOGS_URL setting.
        /// </summary>
        private static string API_URL { get { return Properties.Settings.Default.DISCOGS_URL.TrimEnd('/'); } }
        /// <summary>
        /// Regex of characters dropped from search terms: '#', '-', '.', ':', parentheses,
        /// underscores, any bracketed run such as "[Live]" taken lazily up to its first ']', and
        /// stray brackets. For example "AC-DC [Remastered]" becomes "ACDC " with the space kept,
        /// which later escapes to %20.
        /// </summary>
        protected static string REPLACE_PATTERN = @"(#|-|\.|:|\(|\)|(\[.*?\])|\[|\]|_)*";
        /// <summary>
        /// One deserializer shared by all static methods for every search reply and resource reply.
        /// </summary>
        private static JsonObjectSerializer serializer = new JsonObjectSerializer();
        #endregion

        #region search
        private enum SearchType
        {
            artist,
            release
        }

        /// <summary>
        /// Builds the URL from API_URL, the enum name as the type parameter and the query as given.
        /// For example type release with "artist=X&amp;release_title=Y&amp;per_page=1" gives
        /// "{API_URL}/database/search?type=release&amp;artist=X&amp;release_title=Y&amp;per_page=1".
        /// The query must already be escaped, since nothing here encodes it.
        /// </summary>
        private static SearchResult Search(string query, SearchType type)
        {
            var url = String.Format("{0}/database/search?type={1}&{2}", API_URL, type.ToString(), query);
            var msg = HtmlUtil.GetPageContent(url, Encoding.UTF8);
            return serializer.Deserialize<SearchResult>(msg);
        }

        #endregion

        #region Album

        public static OnlineAlbum GetAlbum(string artist, string title)
        {
            #region remove unnecessary characters
            // Null or empty values skip cleaning and go into the query unchanged; String.Format
            // writes a null argument as an empty value.
            if (!String.IsNullOrEmpty(artist))
            {
                artist = Regex.Replace(artist, REPLACE_PATTERN, "");
                artist = Uri.EscapeDataString(artist);
            }
            if (!String.IsNullOrEmpty(title))
            {
                title = Regex.Replace(title, REPLACE_PATTERN, "");
                title = Uri.EscapeDataString(title);
            }
            #endregion
            // per_page=1 limits the search to its best hit. A missing reply or an empty result
            // list yields null.
            var json = Search(String.Format("artist={0}&release_title={1}&per_page=1", artist, title), SearchType.release);
            if (json == null || json.Results == null || json.Results.Count == 0)
                return null;
            return GetAlbumByUrl(json.Results[0].ResourceUrl);
        }

        /// <summary>
        /// Fetches one release resource and maps it. Original and thumbnail image URLs go to Covers
        /// and Covers_Small at matching indexes, only the first genre is kept, and each track keeps
        /// just its position and title. Returns null only when the reply does not deserialize;
        /// missing images, genres or tracklist leave those parts empty.
        /// </summary>
        private static OnlineAlbum GetAlbumByUrl(string url)
        {
            String data = HtmlUtil.GetPageContent(url, Encoding.UTF8);
            var release = serializer.Deserialize<Release>(data);
            if (release == null)
                return null;
            OnlineAlbum result = new OnlineAlbum();
            if (release.Images != null)
            {
                foreach (var item in release.Images)
                {
                    result.Covers.Add(item.OriginalUrl);
                    result.Covers_Small.Add(item.ThumbUrl);
                }
            }
            result.Title = release.Title;

            if (release.Genres != null && release.Genres.Count > 0)
                result.Genre = release.Genres[0];
            result.Released = release.Released;
            if (release.Tracklist != null)
            {
                foreach (var t in release.Tracklist)
                {
                    OnlineTrack ot = new OnlineTrack() 
                    { 
                        Position = t.Position, 
                        Title = t.Title 
                    };
                    result.Tracklist.Add(ot);
                }
            }
            return result;
        }

        /// <summary>
        /// Unlike GetAlbum, this asks for up to ten release hits and pulls images from every one,
        /// so it costs one search plus one request per hit. With no hits it returns an empty result
        /// rather than null.
        /// </summary>
        public static PosterCoverResult GetAlbumImages(string artist, string title)
        {
            PosterCoverResult result = new PosterCoverResult();
            #region remove unnecessary characters
            if (!String.IsNullOrEmpty(artist))
            {
                artist = Regex.Replace(artist, REPLACE_PATTERN, "");
                artist = Uri.EscapeDataString(artist);
            }
            if (!String.IsNullOrEmpty(title))
            {
                title = Regex.Replace(title, REPLACE_PATTERN, "");
                title = Uri.EscapeDataString(title);
            }
            #endregion
            var relres = Search(String.Format("artist={0}&release_title={1}&per_page=10", artist, title), SearchType.release);
            if (relres == null || relres.Results == null || relres.Results.Count == 0)
                return result;
            foreach (var item in relres.Results)
            {
                GetAlbumImages(ref result, item.ResourceUrl);
            }
            return result;
        }

        /// <summary>
        /// Appends one release's images to the shared result, keeping NormalImages and ThumbImages
        /// index-aligned. A reply without images adds nothing.
        /// </summary>
        private static void GetAlbumImages(ref PosterCoverResult result, string url)
        {
            String page = HtmlUtil.GetPageContent(url, Encoding.UTF8);
            var release = serializer.Deserialize<Release>(page);
            if (release == null || release.Images == null)
                return;
            foreach (var i in release.Images)
            {
                result.NormalImages.Add(i.OriginalUrl);
                result.ThumbImages.Add(i.ThumbUrl);
            }
        }

        #endregion

        #region Artist

        public static OnlineArtist GetArtist(string name)
        {
            #region remove unnecessary characters
            if (!String.IsNullOrEmpty(name))
            {
                name = Regex.Replace(name, REPLACE_PATTERN, "");
                name = Uri.EscapeDataString(name);
            }
            #endregion
            // Artist searches use the free-text q parameter instead of the artist and
            // release_title fields used for releases.
            var res = Search(String.Format("q={0}&per_page=1", name), SearchType.artist);
            if (res == null || res.Results == null || res.Results.Count == 0)
                return null;
            return GetArtistByUrl(res.Results[0].ResourceUrl);
        }

        /// <summary>
        /// Needs two requests: the artist resource for the name and images, then its ReleasesUrl
        /// for the release list. If the second reply has no releases, the artist is still returned
        /// with its name and images. Each release becomes an OnlineAlbum carrying only its title.
        /// </summary>
        private static OnlineArtist GetArtistByUrl(string url)
        {
            String page = HtmlUtil.GetPageContent(url, Encoding.UTF8);
            var artres = serializer.Deserialize<Artist>(page);
            if (artres == null)
                return null;
            OnlineArtist result = new OnlineArtist();
            if (artres.Images != null)
            {
                foreach (var i in artres.Images)
                {
                    result.Posters.Add(i.OriginalUrl);
                    result.Posters_Small.Add(i.ThumbUrl);
                }
            }
            result.Name = artres.Name;
            page = HtmlUtil.GetPageContent(artres.ReleasesUrl, Encoding.UTF8);
            var res = serializer.Deserialize<Artist.ArtistReleases>(page);
            if (res == null || res.Releases == null)
                return result;
            foreach (var r in res.Releases)
            {
                OnlineAlbum album = new OnlineAlbum();
                album.Title = r.Title;
                result.Releases.Add(album);
            }
            return result;
        }

        public static string GetArtistImage(string name)
        {
            string result = String.Empty;
            #region remove unnecessary characters
            // Cleaning works on a copy so that the raw name can still be passed to Htbackdrops
            // below.
            String escapedName = name;
            if (!String.IsNullOrEmpty(escapedName))
            {
                escapedName = Regex.Replace(escapedName, REPLACE_PATTERN, "");
                escapedName = Uri.EscapeDataString(escapedName);
            }
            #endregion
            var search = Search(String.Format("q={0}&per_page=1", escapedName), SearchType.artist);
            if (search == null || search.Results == null || search.Results.Count == 0)
                return result;
            PosterCoverResult cr = new PosterCoverResult();
            GetArtistImages(ref cr, search.Results[0].ResourceUrl);
            // Htbackdrops is asked only when the Discogs top hit had no images. When the search
            // itself finds nothing, the method has already returned the empty string without
            // trying it.
            if (cr.NormalImages.Count == 0)
                Htbackdrops.FindImages(name, ref cr);
            // Returns the first full-size image URL, or String.Empty when neither source found
            // one.
            if (cr.NormalImages.Count != 0)
                return cr.NormalImages[0];
            return result;
        }

        public static PosterCoverResult GetArtistImages(string name)
        {
            PosterCoverResult result = new PosterCoverResult();
            #region remove unnecessary characters
            String escapedName = name;
            if (!String.IsNullOrEmpty(escapedName))
            {
                escapedName = Regex.Replace(escapedName, REPLACE_PATTERN, "");
                escapedName = Uri.EscapeDataString(escapedName);
            }
            #endregion
            var search = Search(String.Format("q={0}&per_page=10", escapedName), SearchType.artist);
            if (search == null || search.Results == null || search.Results.Count == 0) 
                return result;
            foreach (var item in search.Results)
            {
                GetArtistImages(ref result, item.ResourceUrl);
            }
            // Htbackdrops results are appended after the Discogs images, using the unescaped name,
            // whenever the Discogs search had hits.
            Htbackdrops.FindImages(name, ref result);
            return result;
        }

        /// <summary>
        /// Works like the release overload, but deserializes an artist resource.
        /// </summary>
        private static void GetArtistImages(ref PosterCoverResult result, string url)
        {
            String page = HtmlUtil.GetPageContent(url, Encoding.UTF8);
            var artist = serializer.Deserialize<Artist>(page);
            if (artist == null || artist.Images == null)
                return;
            foreach (var i in artist.Images)
            {
                result.NormalImages.Add(i.OriginalUrl);
                result.ThumbImages.Add(i.ThumbUrl);
            }
        }
        #endregion
    }
}
