/*
 * Answers one REST path with an XML document naming the server computer and its operating system
 * version. For any other path it returns false, so the request can go to another service.
 */
using System;
using System.Net.Sockets;
using System.Xml.Linq;
using RESTService;

namespace HMS.Main.Service
{
    /// <summary>
    /// /computer: the name and the operating system of the server computer.
    /// </summary>
    public class ComputerService : IRESTService
    {
        public bool HandleRequest(string httpRequest, int from, int to, Socket client)
        {
            if (!string.Equals(HttpUtil.GetPath(httpRequest), "/computer", StringComparison.OrdinalIgnoreCase))
                return false;

            HttpUtil.SendXml(client, new XElement("computer",
                new XElement("name", Environment.MachineName),
                new XElement("os", Environment.OSVersion.ToString())));
            return true;
        }
    }
}
