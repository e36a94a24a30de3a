// Part of the online-services stand-in (see Program.cs): the version check.
using System.Net;

namespace WebServices
{
    /// <summary>
    /// /android/version.php: the newest version, from data/version.txt.
    /// </summary>
    public class VersionEndpoint : IEndpoint
    {
        public bool Handle(HttpListenerContext context, Data data)
        {
            if (context.Request.Url.AbsolutePath != "/android/version.php")
                return false;

            WebServer.Send(context, 200, "text/plain", data.Text("version.txt").Trim());
            return true;
        }
    }
}
