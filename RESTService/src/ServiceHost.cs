using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace RESTService
{
    /// <summary>
    /// The HTTP host of the services: listens on Port and reads one request per connection, each
    /// on a thread of its own. When EnableSecurity is on, AllowClient is asked for the client's IP
    /// address first (403 when refused). The request is then offered to the services of
    /// ServiceHandler in turn, else to FallbackService; the host closes the connection after.
    /// Start, Stop and Restart may be called from any thread. No event is raised under the lock,
    /// and Stop waits for no thread of the host, since such a thread may be raising an event into
    /// the thread that calls Stop.
    /// </summary>
    public class ServiceHost
    {
        public delegate bool ClientChecker(string ipAddress);
        public delegate void ErrorLogger(string message, Exception exc);
        public delegate void Logger(string message);

        /// <summary>
        /// Asked from the request's thread while EnableSecurity is on; the client is refused
        /// unless it answers true.
        /// </summary>
        public event ClientChecker AllowClient;
        public event ErrorLogger ErrorLog;
        public event Logger ServiceLog;
        /// <summary>
        /// Raised when the host stops, by Stop or by a failing listener.
        /// </summary>
        public event EventHandler ServiceStopped;
        public event StatusChangedEventHandler StatusChanged;

        private const int MAX_REQUEST_LENGTH = 65536;

        private readonly object _sync = new object();
        private TcpListener _listener;

        public ServiceHost(int port)
        {
            Port = port;
        }

        /// <summary>
        /// The port of the next Start.
        /// </summary>
        public int Port { get; set; }

        public string StartMessage { get; set; }
        public string StopMessage { get; set; }
        public string ErrorPortInUseMessage { get; set; }
        public string ErrorServiceNotStartedMessage { get; set; }

        public bool EnableSecurity { get; set; }

        /// <summary>
        /// Answers the requests that no registered service took.
        /// </summary>
        public IRESTService FallbackService { get; set; }

        #region Start and stop

        /// <summary>
        /// Starts listening on Port; does nothing while the host runs.
        /// </summary>
        public void Start()
        {
            TcpListener listener = null;
            Exception error = null;
            int port;
            lock (_sync)
            {
                if (_listener != null)
                    return;

                port = Port;
                try
                {
                    listener = new TcpListener(IPAddress.Any, port);
                    // Lets a restart bind the port while closed connections of the last run linger
                    // (Windows allows that by itself, and there the option would let two hosts
                    // share the port).
                    if (Environment.OSVersion.Platform == PlatformID.Unix)
                        listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    listener.Start();
                    _listener = listener;
                }
                catch (Exception exc)
                {
                    error = exc;
                }
            }

            if (error != null)
            {
                var socketError = error as SocketException;
                Log(socketError != null && socketError.SocketErrorCode == SocketError.AddressAlreadyInUse ? ErrorPortInUseMessage : ErrorServiceNotStartedMessage);
                LogError(string.Format("ServiceHost.Start(); port {0}", port), error);
                OnStatusChanged(StatusChangedEventArgs.Status.ERROR_STATE);
                return;
            }

            var thread = new Thread(() => Listen(listener));
            thread.IsBackground = true;
            thread.Name = "ServiceHost " + port;
            thread.Start();

            Log(string.Format("{0} (port {1})", StartMessage, port));
            OnStatusChanged(StatusChangedEventArgs.Status.ACTIVE_STATE);
        }

        /// <summary>
        /// Stops listening; requests in progress are answered to the end. Does nothing while the
        /// host is stopped.
        /// </summary>
        public void Stop()
        {
            TcpListener listener;
            lock (_sync)
            {
                listener = _listener;
                _listener = null;
            }

            if (listener == null)
                return;

            listener.Stop();
            Stopped();
        }

        /// <summary>
        /// Stops and starts again, on the port Port holds now.
        /// </summary>
        public void Restart()
        {
            Stop();
            Start();
        }

        private void Stopped()
        {
            Log(StopMessage);
            OnStatusChanged(StatusChangedEventArgs.Status.INACTIVE_STATE);
            var handler = ServiceStopped;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        private void Listen(TcpListener listener)
        {
            try
            {
                while (true)
                {
                    var client = listener.AcceptSocket();
                    var thread = new Thread(() => Serve(client));
                    thread.IsBackground = true;
                    thread.Start();
                }
            }
            catch (Exception exc)
            {
                bool stoppedByCall;
                lock (_sync)
                {
                    stoppedByCall = _listener != listener;
                    if (!stoppedByCall)
                        _listener = null;
                }

                // Stop closed the listener, which ends AcceptSocket; Stop reports that itself.
                if (stoppedByCall)
                    return;

                LogError("ServiceHost.Listen()", exc);
                try { listener.Stop(); }
                catch (SocketException) { }
                Stopped();
            }
        }

        #endregion

        #region Requests

        private void Serve(Socket client)
        {
            try
            {
                var request = ReadRequest(client);
                if (request.Length == 0)
                    return;

                var ipAddress = ((IPEndPoint)client.RemoteEndPoint).Address.ToString();
                var lineEnd = request.IndexOf('\n');
                var requestLine = (lineEnd < 0 ? request : request.Substring(0, lineEnd)).TrimEnd('\r');
                Log(string.Format("{0}: {1}", ipAddress, requestLine));

                if (EnableSecurity && !IsAllowed(ipAddress))
                {
                    HttpUtil.Send(client, "403 Forbidden", "text/plain; charset=utf-8", Encoding.UTF8.GetBytes("403 Forbidden"));
                    return;
                }

                long start, end;
                HttpUtil.GetRange(request, out start, out end);
                // A bound past the services' int is not given (FileService reads it as long).
                int from = start <= int.MaxValue ? (int)start : -1, to = end <= int.MaxValue ? (int)end : -1;

                foreach (var service in ServiceHandler.GetServices())
                {
                    if (service.HandleRequest(request, from, to, client))
                        return;
                }

                var fallback = FallbackService;
                if (fallback != null)
                    fallback.HandleRequest(request, from, to, client);
            }
            catch (Exception exc)
            {
                LogError("ServiceHost.Serve()", exc);
            }
            finally
            {
                try { client.Shutdown(SocketShutdown.Both); }
                catch (SocketException) { }
                client.Close();
            }
        }

        /// <summary>
        /// The request line and the headers: read up to the blank line that ends them.
        /// </summary>
        private static string ReadRequest(Socket client)
        {
            var buffer = new byte[4096];
            using (var received = new MemoryStream())
            {
                string request = string.Empty;
                while (received.Length < MAX_REQUEST_LENGTH)
                {
                    int count = client.Receive(buffer);
                    if (count == 0)
                        break;

                    received.Write(buffer, 0, count);
                    request = Encoding.UTF8.GetString(received.GetBuffer(), 0, (int)received.Length);
                    if (request.Contains("\r\n\r\n") || request.Contains("\n\n"))
                        break;
                }
                return request;
            }
        }

        private bool IsAllowed(string ipAddress)
        {
            var checker = AllowClient;
            return checker != null && checker(ipAddress);
        }

        #endregion

        #region Events

        private void Log(string message)
        {
            var handler = ServiceLog;
            if (handler != null && !string.IsNullOrEmpty(message))
                handler(message);
        }

        private void LogError(string message, Exception exc)
        {
            var handler = ErrorLog;
            if (handler != null)
                handler(message, exc);
        }

        private void OnStatusChanged(StatusChangedEventArgs.Status status)
        {
            var handler = StatusChanged;
            if (handler != null)
                handler(this, new StatusChangedEventArgs(status));
        }

        #endregion
    }
}
