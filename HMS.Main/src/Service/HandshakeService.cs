using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using HomeMedia_Main.logging;

namespace HMS.Main.Service
{
    /// <summary>
    /// Lets a client find the service: listens for UDP datagrams on the port number of the
    /// service (the PORT setting, read at each Start) and answers each with the computer's name
    /// and that port, as &lt;handshake&gt;&lt;name/&gt;&lt;port/&gt;&lt;/handshake&gt;. Like the host, Stop waits for
    /// no thread.
    /// </summary>
    public class HandshakeService
    {
        private readonly object _sync = new object();
        private UdpClient _udp;

        /// <summary>
        /// Starts listening; does nothing while it listens.
        /// </summary>
        public void Start()
        {
            UdpClient udp;
            int port = Properties.Settings.Default.PORT;
            lock (_sync)
            {
                if (_udp != null)
                    return;

                try
                {
                    udp = new UdpClient(new IPEndPoint(IPAddress.Any, port));
                }
                catch (SocketException exc)
                {
                    ErrorLogger.Log(string.Format("HandshakeService.Start(); port {0}", port), exc);
                    return;
                }
                _udp = udp;
            }

            var thread = new Thread(() => Listen(udp, port));
            thread.IsBackground = true;
            thread.Name = "HandshakeService " + port;
            thread.Start();
        }

        public void Stop()
        {
            UdpClient udp;
            lock (_sync)
            {
                udp = _udp;
                _udp = null;
            }

            if (udp != null)
                udp.Close();
        }

        /// <summary>
        /// Stops and starts again, on the port saved now.
        /// </summary>
        public void Restart()
        {
            Stop();
            Start();
        }

        private void Listen(UdpClient udp, int port)
        {
            var answer = Encoding.UTF8.GetBytes(new XElement("handshake",
                new XElement("name", Environment.MachineName),
                new XElement("port", port)).ToString(SaveOptions.DisableFormatting));

            while (true)
            {
                try
                {
                    var sender = new IPEndPoint(IPAddress.Any, 0);
                    udp.Receive(ref sender);
                    udp.Send(answer, answer.Length, sender);
                }
                catch (Exception exc)
                {
                    lock (_sync)
                    {
                        // Stop closed the client, which ends Receive.
                        if (_udp != udp)
                            return;
                    }

                    // Windows reports here that an earlier answer found no one listening.
                    var socketExc = exc as SocketException;
                    if (socketExc != null && socketExc.SocketErrorCode == SocketError.ConnectionReset)
                        continue;

                    ErrorLogger.Log("HandshakeService.Listen()", exc);
                    Stop();
                    return;
                }
            }
        }
    }
}
