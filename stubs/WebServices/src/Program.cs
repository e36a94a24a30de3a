// Stand-in for the online services the HomeMedia programs call (version check and, added by
// their parts, the movie, series, music, image and trailer sites): one small web server on
// 127.0.0.1, answering from the data files in its data folder.
using System;
using System.Threading;

namespace WebServices
{
    public static class Program
    {
        /// <summary>
        /// WebServices.exe port: serves until the process is ended.
        /// </summary>
        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: WebServices.exe <port>");
                return 2;
            }

            using (var server = new WebServer(port))
            {
                server.Start();
                Console.WriteLine("Serving on {0}", server.BaseAddress);
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
