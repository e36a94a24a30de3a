// Part of the online-services stand-in (see Program.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace WebServices
{
    /// <summary>
    /// An HTTP server on 127.0.0.1 that offers each request to every IEndpoint of this assembly.
    /// </summary>
    public sealed class WebServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly List<IEndpoint> _endpoints;
        private readonly Data _data;
        private Thread _thread;

        public string BaseAddress { get; private set; }

        public WebServer(int port) : this(port, new Data())
        {
        }

        public WebServer(int port, Data data)
        {
            _data = data;
            BaseAddress = string.Format("http://127.0.0.1:{0}/", port);
            _listener.Prefixes.Add(BaseAddress);
            _endpoints = typeof(WebServer).Assembly.GetTypes()
                .Where(t => typeof(IEndpoint).IsAssignableFrom(t) && !t.IsInterface && !t.IsAbstract)
                .Select(t => (IEndpoint)Activator.CreateInstance(t))
                .ToList();
        }

        public void Start()
        {
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true };
            _thread.Start();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            try
            {
                if (!_endpoints.Any(e => e.Handle(context, _data)))
                    Send(context, 404, "text/plain", "not found");
            }
            catch (Exception ex)
            {
                try { Send(context, 500, "text/plain", ex.Message); } catch { }
            }
        }

        public static void Send(HttpListenerContext context, int status, string contentType, string text)
        {
            Send(context, status, contentType + "; charset=utf-8", Encoding.UTF8.GetBytes(text));
        }

        public static void Send(HttpListenerContext context, int status, string contentType, byte[] body)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        /// <summary>
        /// Answers an image the data names with the data folder's placeholder image, else 404.
        /// </summary>
        public static bool SendImage(HttpListenerContext context, Data data, bool named)
        {
            // Every named image is answered with the same placeholder bytes, unlike the real image
            // service, which serves the picture that was asked for.
            if (named)
                Send(context, 200, "image/jpeg", File.ReadAllBytes(Path.Combine(data.Folder, "placeholder.jpg")));
            else
                Send(context, 404, "text/plain", "not found");
            return true;
        }

        public void Dispose()
        {
            if (_listener.IsListening)
                _listener.Stop();
            _listener.Close();
        }
    }
}
