using System.Net.Sockets;

namespace RESTService
{
    /// <summary>
    /// A service of the host. The host offers every request to each registered service in turn.
    /// </summary>
    public interface IRESTService
    {
        /// <summary>
        /// Answers the request on client and returns true when the request is one of this
        /// service's; returns false, writing nothing, otherwise. from and to are the bounds of the
        /// request's byte range (Range: bytes=from-to), -1 where the request gives none.
        /// </summary>
        bool HandleRequest(string httpRequest, int from, int to, Socket client);
    }
}
