using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;

namespace Dratavo.Tests.StandIns
{
    /// <summary>
    /// Runs a stand-in program of stubs/ (its built dll named by the test assembly's metadata under the stand-in's
    /// name) on the given port of 127.0.0.1 (a free one if none), answering from the given data.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        private readonly Process _process;

        public StandIn(string name, string data, int port = 0)
        {
            Port = port != 0 ? port : FreePort();
            DataFile = Path.Combine(Path.GetTempPath(), name + "-" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(DataFile, data);
            // Single throws unless exactly one metadata entry carries this name.
            string program = typeof(StandIn).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == name).Value;
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            foreach (string argument in new[] { program, "--urls", Url, "--DataFile", DataFile })
                start.ArgumentList.Add(argument);
            _process = Process.Start(start);
            _process.OutputDataReceived += (s, e) => { };
            _process.ErrorDataReceived += (s, e) => { };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            var deadline = DateTime.UtcNow.AddSeconds(60);
            while (true)
            {
                try
                {
                    using (var client = new TcpClient())
                        client.Connect(IPAddress.Loopback, Port);
                    return;
                }
                catch (SocketException) when (!_process.HasExited && DateTime.UtcNow < deadline)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public int Port { get; }

        public string Url => "http://127.0.0.1:" + Port;

        public string DataFile { get; }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            // Kill throws InvalidOperationException if the process has already exited; that case
            // is ignored.
            try { _process.Kill(); _process.WaitForExit(10000); } catch (InvalidOperationException) { }
            File.Delete(DataFile);
        }
    }
}
