// Part of the online-services stand-in (see Program.cs).
using System.Net;

namespace WebServices
{
    /// <summary>
    /// One site of the stand-in. Every class implementing it is found and asked in turn.
    /// </summary>
    public interface IEndpoint
    {
        /// <summary>
        /// Answers the request and returns true when it is one of this site's.
        /// </summary>
        bool Handle(HttpListenerContext context, Data data);
    }
}
