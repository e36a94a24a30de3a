/*
 * Gives tests a loopback TCP port that was unused moments ago, and an empty folder of their own
 * under the system temp directory.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

// The programs keep their state in statics (settings, texts, logs): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HomeMedia.Tests
{
    static class TestSupport
    {
        public static int FreePort()
        {
            // Port 0 makes the system pick an unused port, which is read from the endpoint after
            // Start.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static string NewFolder()
        {
            // A new GUID in "N" format (32 hex digits) gives every call its own folder.
            var folder = Path.Combine(Path.GetTempPath(), "homemedia-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
