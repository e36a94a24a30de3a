/*
 * These two thin subclasses of the WMPRemote services copy the ENABLE_DEBUG_MODE setting into the
 * library's static WMPService.ENABLE_DEBUG_MODE before each request reaches the base handler. A
 * changed setting therefore applies from the next request on, and both classes write the same
 * static flag.
 */
using System;
using System.Net.Sockets;
using HMS.Main.Properties;
using HomeMedia_Main.logging;

namespace HomeMedia_Service.Service
{
    class WMPService : WMPRemote.Service.WMPService
    {
        public override Boolean HandleRequest(String httpRequest, Int32 from, Int32 to, Socket client)
        {
            WMPRemote.Service.WMPService.ENABLE_DEBUG_MODE = Settings.Default.ENABLE_DEBUG_MODE;

            return base.HandleRequest(httpRequest, from, to, client);
        }
    }

    public class WMPBrowseService : WMPRemote.Service.WMPBrowseService
    {
        public override Boolean HandleRequest(String httpRequest, Int32 from, Int32 to, Socket client)
        {
            WMPRemote.Service.WMPService.ENABLE_DEBUG_MODE = Settings.Default.ENABLE_DEBUG_MODE;

            return base.HandleRequest(httpRequest, from, to, client);
        }
    }
}
