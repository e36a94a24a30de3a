using System;
using System.Net;
using System.Text;
using System.Xml;
using HomeMedia_Main;
using HomeMedia_Main.logging;
using HomeMedia_DatabaseManager.Properties;

namespace HomeMedia_DatabaseManager.Music_Files.Grabber
{
    /// <summary>
    /// Artist images and backdrops from the backdrop site's API at the HTBACKDROPS_URL setting,
    /// with the key of HTBACKDROPS_API_KEY. It is the second source beside Discogs, so a site that
    /// can't be reached is logged and gives nothing rather than an error.
    /// </summary>
    public static class Htbackdrops
    {
        #region fields
        // The site's music section and its categories
        private const int MUSIC = 1;
        private const int BACKDROPS = 1;
        private const int ARTIST_IMAGES = 5;
        #endregion

        /// <summary>
        /// Appends the artist's images: full size to NormalImages, thumbnails to ThumbImages.
        /// </summary>
        public static void FindImages(string artistName, ref PosterCoverResult result)
        {
            Search(artistName, ARTIST_IMAGES, result);
        }

        /// <summary>
        /// The artist's backdrops, full size and thumbnails; empty when there is none.
        /// </summary>
        public static PosterCoverResult FindBackdrops(string artistName)
        {
            PosterCoverResult result = new PosterCoverResult();
            Search(artistName, BACKDROPS, result);
            return result;
        }

        /// <summary>
        /// The first full-size backdrop of the artist, or an empty string.
        /// </summary>
        public static string FindBackdrop(string artistName)
        {
            PosterCoverResult result = FindBackdrops(artistName);
            return result.NormalImages.Count > 0 ? result.NormalImages[0] : String.Empty;
        }

        /// <summary>
        /// Searches the category for images whose names hold every word of the artist's name and
        /// adds the download address of each one.
        /// </summary>
        private static void Search(string artistName, int category, PosterCoverResult result)
        {
            if (String.IsNullOrWhiteSpace(artistName))
                return;
            string api = String.Format("{0}/api/{1}", Settings.Default.HTBACKDROPS_URL.TrimEnd('/'), Uri.EscapeDataString(Settings.Default.HTBACKDROPS_API_KEY));
            string url = String.Format("{0}/searchXML?keywords={1}&default_operator=and&aid={2}&cid={3}", api, Uri.EscapeDataString(artistName), MUSIC, category);
            try
            {
                XmlDocument doc = new XmlDocument() { XmlResolver = null };
                doc.LoadXml(HtmlUtil.GetPageContent(url, Encoding.UTF8));
                foreach (XmlNode id in doc.SelectNodes("/search/images/image/id"))
                {
                    result.NormalImages.Add(String.Format("{0}/download/{1}/fullsize", api, id.InnerText.Trim()));
                    result.ThumbImages.Add(String.Format("{0}/download/{1}/thumbnail", api, id.InnerText.Trim()));
                }
            }
            catch (Exception ex) when (ex is WebException || ex is XmlException)
            {
                ErrorLogger.Log(String.Format("Htbackdrops.Search(a,c,r); An error occurred while searching images of '{0}'", artistName), ex);
            }
        }
    }
}
