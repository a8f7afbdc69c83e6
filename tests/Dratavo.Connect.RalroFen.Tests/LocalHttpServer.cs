using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Dratavo.Connect.RalroFen.Tests
{
    /// <summary>
    /// One HttpListener on 127.0.0.1 that records each request and answers it with a fixed reply.
    /// </summary>
    internal sealed class LocalHttpServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public LocalHttpServer(int status, string contentType, string body)
        {
            // Port 0 picks a free port, which is released again so HttpListener can claim it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Address = $"http://127.0.0.1:{port}/";
            // HttpListener prefixes must end with a slash.
            listener.Prefixes.Add(Address);
            listener.Start();
            _ = Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    // GetContextAsync throws once the listener is closed, which ends the loop.
                    try { context = await listener.GetContextAsync(); } catch { return; }
                    using (var reader = new StreamReader(context.Request.InputStream))
                        LastBody = reader.ReadToEnd();
                    LastUrl = context.Request.Url;
                    LastMethod = context.Request.HttpMethod;
                    LastAuthorization = context.Request.Headers["Authorization"];
                    // Every request gets the same status, content type and body.
                    var bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.StatusCode = status;
                    context.Response.ContentType = contentType;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            });
        }

        public string Address { get; }
        public Uri LastUrl { get; private set; }
        public string LastMethod { get; private set; }
        public string LastBody { get; private set; }
        public string LastAuthorization { get; private set; }

        /// <summary>
        /// Closing the listener also ends the request loop.
        /// </summary>
        public void Dispose() => listener.Close();
    }
}
