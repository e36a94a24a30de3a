/*
 * Answers one REST path with an XML list of the server's hardware addresses, one interface element
 * per adapter. Other paths return false and are left to other services.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Xml.Linq;
using RESTService;

namespace HMS.Main.Service
{
    /// <summary>
    /// /mac: the MAC addresses of the server's network interfaces, so a client can wake it.
    /// </summary>
    public class MacService : IRESTService
    {
        public bool HandleRequest(string httpRequest, int from, int to, Socket client)
        {
            if (!string.Equals(HttpUtil.GetPath(httpRequest), "/mac", StringComparison.OrdinalIgnoreCase))
                return false;

            // Loopback adapters and adapters with an empty physical address are left out. Each
            // address is written as two hex digits per byte joined by hyphens.
            var interfaces = from nic in NetworkInterface.GetAllNetworkInterfaces()
                             where nic.NetworkInterfaceType != NetworkInterfaceType.Loopback
                             let address = nic.GetPhysicalAddress().GetAddressBytes()
                             where address.Length > 0
                             select new XElement("interface",
                                 new XAttribute("name", nic.Name),
                                 new XAttribute("address", BitConverter.ToString(address)));

            HttpUtil.SendXml(client, new XElement("mac", interfaces));
            return true;
        }
    }
}
