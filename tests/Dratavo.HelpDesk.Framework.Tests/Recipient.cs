using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace Dratavo.HelpDesk.Framework.Tests
{
    /// <summary>
    /// A local HTTP server on 127.0.0.1 that records each request and answers it with <see cref="Answer"/>.
    /// </summary>
    public sealed class Recipient : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public Recipient(Func<Request, (int Status, string Json)> answer)
        {
            Answer = answer;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _listener.Prefixes.Add(BaseUri);
            _listener.Start();
            Task.Run(Serve);
        }

        public Func<Request, (int Status, string Json)> Answer { get; }

        public int Port { get; }

        public string BaseUri => "http://127.0.0.1:" + Port + "/";

        public List<Request> Requests { get; } = new List<Request>();

        public void Dispose() => _listener.Close();

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                var request = new Request(context.Request.HttpMethod, context.Request.RawUrl, context.Request.Headers["Authorization"], body, DateTime.UtcNow);
                lock (Requests) Requests.Add(request);
                var (status, json) = Answer(request);
                context.Response.StatusCode = status;
                byte[] bytes = Encoding.UTF8.GetBytes(json ?? string.Empty);
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public record Request(string Method, string Path, string Authorization, string Body, DateTime Time);

        /// <summary>
        /// Runs the net48 test driver under Mono with the arguments; its last output line.
        /// </summary>
        public static string RunDriver(params string[] args)
        {
            string directory = typeof(Recipient).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "DriverDirectory").Value;
            var start = new ProcessStartInfo("mono") { WorkingDirectory = directory, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            start.ArgumentList.Add("Dratavo.HelpDesk.Framework.TestDriver.exe");
            foreach (string arg in args) start.ArgumentList.Add(arg);
            using var process = Process.Start(start);
            Task<string> error = process.StandardError.ReadToEndAsync();
            string output = process.StandardOutput.ReadToEnd();
            if (!process.WaitForExit(60000)) { process.Kill(); throw new TimeoutException("driver did not finish"); }
            string last = output.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).LastOrDefault();
            return last ?? throw new InvalidOperationException("driver printed nothing: " + error.Result);
        }
    }
}
