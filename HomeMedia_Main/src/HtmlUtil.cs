using System;
using System.Net;
using System.Text;

namespace HomeMedia_Main
{
    public static class HtmlUtil
    {
        /// <summary>
        /// The newest version string, read from the VERSION_URL setting; null on any failure.
        /// </summary>
        public static string GetOnlineVersion()
        {
            try
            {
                var version = GetPageContent(Properties.Settings.Default.VERSION_URL, Encoding.UTF8);
                return string.IsNullOrWhiteSpace(version) ? null : version.Trim();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The body of the page at url, decoded with encoding. Throws when the page can't be read.
        /// </summary>
        public static string GetPageContent(string url, Encoding encoding)
        {
            using (var client = new WebClient())
            {
                client.Headers[HttpRequestHeader.UserAgent] = "HomeMedia/" + GlobalSettings.VERSION;
                client.Encoding = encoding;
                return client.DownloadString(url);
            }
        }
    }
}
