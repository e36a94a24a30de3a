// Stand-in for WMPRemote.Service.WMPService of the Windows Media Player remote library
// (WMPRemote.dll), the service that controls the player through WmpRemote. Without the player
// there is nothing to control: it takes no request, so each goes on to the next service.
using System.Net.Sockets;
using RESTService;
using WMPRemote.Delegates;

namespace WMPRemote.Service
{
    public class WMPService : IRESTService
    {
        public static bool ENABLE_DEBUG_MODE { get; set; }

#pragma warning disable 67 // raised by the real service only, around its use of the player
        public static event RemoteNotifier InstallWMPRemote;
        public static event RemoteNotifier UninstallWMPRemote;
#pragma warning restore 67

        /// <summary>
        /// The remote control the program has installed; null while none is.
        /// </summary>
        public static WindowsMediaPlayerRemote WmpRemote { get; set; }

        public virtual bool HandleRequest(string httpRequest, int from, int to, Socket client)
        {
            return false;
        }
    }
}
