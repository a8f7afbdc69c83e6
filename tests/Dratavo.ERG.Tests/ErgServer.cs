using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Dratavo.Tests.StandIns;

namespace Dratavo.ERG.Tests
{
    /// <summary>
    /// Runs the ERG server program under Mono on 127.0.0.1 with its shipped app.config, ports
    /// changed to free ones and the device management server pointed at its stand-in
    /// (stubs/DeviceManagementServer), which knows an enabled enrolled device, a disabled one and
    /// an unenrolled one.
    /// </summary>
    public sealed class ErgServer : IDisposable
    {
        private readonly string _directory;
        private readonly Process _process;
        private readonly StandIn _deviceManagement = new StandIn("DeviceManagementServer", @"{
            ""Devices"": {
                ""known-device"": { ""IsEnabled"": true, ""IsEnrolled"": true },
                ""disabled-device"": { ""IsEnabled"": false, ""IsEnrolled"": true },
                ""unenrolled-device"": { ""IsEnabled"": true, ""IsEnrolled"": false }
            }
        }");
        private readonly StringBuilder _output = new StringBuilder();

        public int Port { get; }

        public string Output { get { lock (_output) return _output.ToString(); } }

        public ErgServer() : this(new string[0])
        {
        }

        /// <summary>Runs the server with the named settings taken out of its config.</summary>
        internal ErgServer(params string[] absentSettings)
        {
            Port = StandIn.FreePort();
            string source = typeof(ErgServer).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "ErgServerDirectory").Value;
            _directory = Path.Combine(Path.GetTempPath(), "erg-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_directory);
            foreach (string file in Directory.GetFiles(source))
                File.Copy(file, Path.Combine(_directory, Path.GetFileName(file)));

            string configPath = Path.Combine(_directory, "Dratavo.ERG.Server.exe.config");
            XDocument config = XDocument.Load(configPath);
            void Set(string key, string value) => config.Descendants("add").Single(e => (string)e.Attribute("key") == key).SetAttributeValue("value", value);
            Set("Port", Port.ToString());
            Set("DevicIDSyncPort", StandIn.FreePort().ToString());
            Set("MobiControlServer", "127.0.0.1:" + _deviceManagement.Port);
            foreach (string key in absentSettings)
                config.Descendants("add").Single(e => (string)e.Attribute("key") == key).Remove();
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
            _deviceManagement.Dispose();
            try { Directory.Delete(_directory, true); } catch { }
        }
    }
}
