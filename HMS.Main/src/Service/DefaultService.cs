using System.Net.Sockets;
using System.Text;
using RESTService;

namespace HMS.Main.Service
{
    /// <summary>
    /// The answer to every request that no service took: 404.
    /// </summary>
    public class DefaultService : IRESTService
    {
        public bool HandleRequest(string httpRequest, int from, int to, Socket client)
        {
            HttpUtil.Send(client, "404 Not Found", "text/plain; charset=utf-8", Encoding.UTF8.GetBytes("404 Not Found: " + HttpUtil.GetPath(httpRequest)));
            return true;
        }
    }
}
