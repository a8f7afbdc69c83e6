using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

/// <summary>
/// A DRATAVO Identity stand-in on 127.0.0.1: each request is recorded and answered by the test's handler.
/// </summary>
public sealed class FakeIdentityServer : IDisposable
{
    private readonly HttpListener listener = new HttpListener();
    private readonly Func<Recorded, (int Status, string Json)> handler;

    public record Recorded(string Method, string Path, string Authorization, string ApiVersion, string Body);

    public FakeIdentityServer(Func<Recorded, (int Status, string Json)> handler)
    {
        this.handler = handler;
        // Port 0 makes the OS pick a free loopback port. The probe is stopped so that HttpListener
        // can bind that same port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        BaseAddress = $"http://127.0.0.1:{port}/";
        listener.Prefixes.Add(BaseAddress);
        listener.Start();
        Task.Run(ServeAsync);
    }

    public string BaseAddress { get; }

    public List<Recorded> Requests { get; } = new List<Recorded>();

    private async Task ServeAsync()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            // GetContextAsync throws once Dispose closes the listener, and returning here ends the
            // serve loop.
            try { context = await listener.GetContextAsync(); }
            catch (Exception) { return; }

            // The body is read before the handler runs, so the handler and the recorded request
            // both see it.
            string body = new StreamReader(context.Request.InputStream).ReadToEnd();
            var recorded = new Recorded(context.Request.HttpMethod, context.Request.Url.AbsolutePath,
                context.Request.Headers["Authorization"], context.Request.Headers["api-version"], body);
            // The serve loop runs on a pool thread while the test thread reads Requests, so adds
            // lock on the list.
            lock (Requests) { Requests.Add(recorded); }

            (int status, string json) = handler(recorded);
            byte[] bytes = Encoding.UTF8.GetBytes(json);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }

    public void Dispose()
    {
        listener.Close();
    }
}
