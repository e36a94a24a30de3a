/*
 * Tests of ServiceHost, of the UDP handshake, and of the stored device and player settings.
 * ServiceHandler is a static registry, so ComputerService and MacService are registered once in
 * the static constructor. Each test starts its own host on a free port with DefaultService as the
 * fallback and stops it in finally. Get sends a raw HTTP/1.1 GET over a TcpClient and returns the
 * whole response, with status line, headers and body.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using HMS.Main;
using HMS.Main.Service;
using HMS.Main.Settings;
using RESTService;
using Xunit;

namespace HomeMedia.Tests
{
    public class ServiceHostTests
    {
        // ServiceHandler is one registry for the whole test run: registered once.
        static ServiceHostTests()
        {
            ServiceHandler.RegisterService(new ComputerService());
            ServiceHandler.RegisterService(new MacService());
        }

        static ServiceHost StartHost()
        {
            var host = new ServiceHost(TestSupport.FreePort()) { FallbackService = new DefaultService() };
            host.Start();
            return host;
        }

        static string Get(ServiceHost host, string path)
        {
            // Each request opens a new connection. ReadToEnd returns only once the host closes it,
            // so a host that kept the connection open would hang the test.
            using (var client = new TcpClient("127.0.0.1", host.Port))
            {
                var request = Encoding.ASCII.GetBytes("GET " + path + " HTTP/1.1\r\nHost: test\r\n\r\n");
                client.GetStream().Write(request, 0, request.Length);
                return new StreamReader(client.GetStream()).ReadToEnd();
            }
        }

        [Fact]
        public void ComputerAnswersUnknownPathIs404AndHostRestarts()
        {
            var host = StartHost();
            var states = new System.Collections.Generic.List<StatusChangedEventArgs.Status>();
            // Records every status change, so their order can be checked after the restart.
            host.StatusChanged += (s, e) => states.Add(e.Argument);
            try
            {
                var answer = Get(host, "/computer");
                Assert.StartsWith("HTTP/1.1 200", answer);
                Assert.Contains("<name>" + Environment.MachineName + "</name>", answer);
                // A path with no registered service goes to the fallback, which answers 404.
                Assert.StartsWith("HTTP/1.1 404", Get(host, "/nothing/here"));

                host.Stop();
                // After Stop nothing listens on the port, so connecting throws SocketException.
                Assert.Throws<SocketException>(() => Get(host, "/computer"));
                host.Start();
                Assert.StartsWith("HTTP/1.1 200", Get(host, "/mac"));
                // Only the Stop and the second Start appear, because the first Start ran before
                // the handler was attached.
                Assert.Equal(new[] { StatusChangedEventArgs.Status.INACTIVE_STATE, StatusChangedEventArgs.Status.ACTIVE_STATE }, states.ToArray());
            }
            finally
            {
                host.Stop();
            }
        }

        [Fact]
        public void SecurityAsksAllowClientAndRefusesWith403()
        {
            var host = StartHost();
            bool allow = false;
            string asked = null;
            // AllowClient receives the client's IP as a string, and its return value decides
            // whether the request is served.
            host.AllowClient += ip => { asked = ip; return allow; };
            try
            {
                Assert.StartsWith("HTTP/1.1 200", Get(host, "/computer"));
                // With security off, the handler is never asked.
                Assert.Null(asked);

                host.EnableSecurity = true;
                // With security on and the handler returning false, the host answers 403; the IP
                // passed to the handler is the loopback address.
                Assert.StartsWith("HTTP/1.1 403", Get(host, "/computer"));
                Assert.Equal("127.0.0.1", asked);
                allow = true;
                Assert.StartsWith("HTTP/1.1 200", Get(host, "/computer"));
            }
            finally
            {
                host.Stop();
            }
        }

        [Fact]
        public void HandshakeAnswersADatagramWithNameAndPort()
        {
            var settings = HMS.Main.Properties.Settings.Default;
            var original = settings.PORT;
            // The handshake is sent to the PORT setting, so a free port is set before
            // HandshakeService is created and started, and the old value is restored in finally.
            settings.PORT = TestSupport.FreePort();
            var handshake = new HandshakeService();
            try
            {
                handshake.Start();
                using (var client = new UdpClient())
                {
                    // The five-second timeout makes a missing answer fail the test instead of
                    // blocking it.
                    client.Client.ReceiveTimeout = 5000;
                    // A one-byte datagram is enough to draw the answer, which gives the machine
                    // name and this port as XML.
                    client.Send(new byte[] { 1 }, 1, new IPEndPoint(IPAddress.Loopback, settings.PORT));
                    var sender = new IPEndPoint(IPAddress.Any, 0);
                    var answer = Encoding.UTF8.GetString(client.Receive(ref sender));
                    Assert.Equal("<handshake><name>" + Environment.MachineName + "</name><port>" + settings.PORT + "</port></handshake>", answer);
                }
            }
            finally
            {
                handshake.Stop();
                settings.PORT = original;
            }
        }

        [Fact]
        public void DeviceIsStoredChangedAndRemoved()
        {
            var device = new RemoteDeviceSetting("tablet", "127.0.0.77");
            RemoteDeviceSetting.AppendDevice(device);
            try
            {
                var found = RemoteDeviceSetting.GetDeviceFor("127.0.0.77");
                Assert.Equal("tablet", found.Name);
                // A newly appended device is not allowed until IsAllowed is set.
                Assert.False(found.IsAllowed);

                found.IsAllowed = true;
                // Setting IsAllowed on the found object shows up in a fresh GetDeviceFor lookup
                // without any separate save call.
                Assert.True(RemoteDeviceSetting.GetDeviceFor("127.0.0.77").IsAllowed);
            }
            finally
            {
                // Removing the device in finally keeps it from staying registered if an assert
                // fails; after removal, lookups give null.
                RemoteDeviceSetting.Remove(device);
            }
            Assert.Null(RemoteDeviceSetting.GetDeviceFor("127.0.0.77"));
        }

        [Fact]
        public void PlayerPathIsSavedAndReadBack()
        {
            var player = PlayerRetriever.GetPlayers().First(p => p.Name == PlayerRetriever.MUSIC_PLAYER);
            var original = player.Path;
            try
            {
                // The path does not need to exist; only saving and reading back are checked.
                player.Path = @"C:\players\music.exe";
                PlayerRetriever.SavePlayer(player);
                Assert.Equal(player.Path, PlayerRetriever.GetPlayers().First(p => p.Name == PlayerRetriever.MUSIC_PLAYER).Path);
            }
            finally
            {
                // Saving the original path back leaves the player setting as it was before the
                // test.
                player.Path = original;
                PlayerRetriever.SavePlayer(player);
            }
        }
    }
}
