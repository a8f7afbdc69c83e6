using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Dratavo.ERG.Tests
{
    /// <summary>
    /// Runs the ERG server program under Mono on 127.0.0.1 with its shipped app.config, ports
    /// changed to free ones and the device management server pointed at a local stand-in that
    /// answers compliance queries from <see cref="Devices"/>.
    /// </summary>
    public sealed class ErgServer : IDisposable
    {
        private readonly string _directory;
        private readonly Process _process;
        private readonly HttpListener _deviceManagement;
        private readonly StringBuilder _output = new StringBuilder();

        /// <summary>Device id -> (IsEnabled, IsEnrolled) known to the device management stand-in.</summary>
        public Dictionary<string, (bool Enabled, bool Enrolled)> Devices { get; } = new Dictionary<string, (bool, bool)>();

        public int Port { get; }

        public string Output { get { lock (_output) return _output.ToString(); } }

        public ErgServer()
        {
            Port = FreePort();
            int deviceManagementPort = FreePort();

            _deviceManagement = new HttpListener();
            _deviceManagement.Prefixes.Add("http://127.0.0.1:" + deviceManagementPort + "/");
            _deviceManagement.Start();
            Task.Run(AnswerDeviceManagement);

            string source = typeof(ErgServer).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "ErgServerDirectory").Value;
            _directory = Path.Combine(Path.GetTempPath(), "erg-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_directory);
            foreach (string file in Directory.GetFiles(source))
                File.Copy(file, Path.Combine(_directory, Path.GetFileName(file)));

            string configPath = Path.Combine(_directory, "Dratavo.ERG.Server.exe.config");
            XDocument config = XDocument.Load(configPath);
            void Set(string key, string value) => config.Descendants("add").Single(e => (string)e.Attribute("key") == key).SetAttributeValue("value", value);
            Set("Port", Port.ToString());
            Set("DevicIDSyncPort", FreePort().ToString());
            Set("MobiControlServer", "127.0.0.1:" + deviceManagementPort);
            config.Save(configPath);

            var start = new ProcessStartInfo("mono", "Dratavo.ERG.Server.exe")
            {
                WorkingDirectory = _directory,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            // Mono keeps the CSP key container under the user's config folder; keep it in the run folder.
            start.Environment["XDG_CONFIG_HOME"] = Path.Combine(_directory, "config");
            _process = Process.Start(start);
            _process.OutputDataReceived += (s, e) => { lock (_output) _output.AppendLine(e.Data); };
            _process.ErrorDataReceived += (s, e) => { lock (_output) _output.AppendLine(e.Data); };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();

            var deadline = DateTime.UtcNow.AddSeconds(90);
            while (!Output.Contains("Server running on port") && !_process.HasExited && DateTime.UtcNow < deadline)
                Thread.Sleep(100);
            if (!Output.Contains("Server running on port"))
                throw new InvalidOperationException("ERG server did not start:\n" + Output);
        }

        public void Dispose()
        {
            try { if (!_process.HasExited) _process.Kill(); _process.WaitForExit(10000); } catch { }
            try { _deviceManagement.Stop(); } catch { }
            try { Directory.Delete(_directory, true); } catch { }
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private async Task AnswerDeviceManagement()
        {
            while (_deviceManagement.IsListening)
            {
                HttpListenerContext context;
                try { context = await _deviceManagement.GetContextAsync(); }
                catch { return; }

                // GET /api/devices/{id}/compliance
                string[] segments = context.Request.Url.AbsolutePath.Trim('/').Split('/');
                string body = "{}";
                context.Response.StatusCode = 404;
                if (segments.Length == 4 && segments[1] == "devices" && Devices.TryGetValue(segments[2], out var device))
                {
                    context.Response.StatusCode = 200;
                    body = "{\"ComplianceItems\":[{\"ComplianceType\":\"IsEnabled\",\"ComplianceValue\":" + device.Enabled.ToString().ToLowerInvariant() +
                           "},{\"ComplianceType\":\"IsEnrolled\",\"ComplianceValue\":" + device.Enrolled.ToString().ToLowerInvariant() + "}]}";
                }
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }
    }
}
