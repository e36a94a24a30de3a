// Stand-in for WMPRemote.Service.WMPBrowseService of the Windows Media Player remote library
// (WMPRemote.dll), the service that browses the player's library. Without the player there is
// no library: it takes no request, so each goes on to the next service.
using System.Net.Sockets;
using RESTService;

namespace WMPRemote.Service
{
    public class WMPBrowseService : IRESTService
    {
        public virtual bool HandleRequest(string httpRequest, int from, int to, Socket client)
        {
            return false;
        }
    }
}
