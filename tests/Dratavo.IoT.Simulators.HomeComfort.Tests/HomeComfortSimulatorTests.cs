using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xunit;

namespace Dratavo.IoT.Simulators.HomeComfort.Tests
{
    public class HomeComfortSimulatorTests
    {
        /// <summary>
        /// Starts the simulator with mono-service from a copy of its build folder, its shipped
        /// app.config pointed at a free port, and asks for the locations it built from that file.
        /// </summary>
        [Fact]
        public async Task ServiceStartsAndServesTheConfiguredLocations()
        {
            string source = typeof(HomeComfortSimulatorTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "SimulatorDirectory").Value;
            string directory = Path.Combine(Path.GetTempPath(), "homecomfort-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            foreach (string file in Directory.GetFiles(source))
                File.Copy(file, Path.Combine(directory, Path.GetFileName(file)));

            int port;
            using (var probe = new TcpListener(IPAddress.Loopback, 0))
            {
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
            }
            string configPath = Path.Combine(directory, "Dratavo.IoT.Simulators.HomeComfort.exe.config");
            XDocument config = XDocument.Load(configPath);
            config.Descendants("add").Single(e => (string)e.Attribute("key") == "ThermostatUrl").SetAttributeValue("value", $"http://127.0.0.1:{port}/");
            config.Save(configPath);

            var output = new StringBuilder();
            var start = new ProcessStartInfo("mono-service", $"--no-daemon -l:{directory}/service.lock Dratavo.IoT.Simulators.HomeComfort.exe")
            {
                WorkingDirectory = directory,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            using var process = Process.Start(start);
            process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            process.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            try
            {
                string Output() { lock (output) return output.ToString(); }
                var deadline = DateTime.UtcNow.AddSeconds(60);
                while (!Output().Contains("HomeComfort simulator started") && !process.HasExited && DateTime.UtcNow < deadline)
                    await Task.Delay(100);
                Assert.True(Output().Contains("HomeComfort simulator started"), Output());

                using var client = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/") };
                HttpResponseMessage locations = await client.GetAsync("v2/locations?apikey=key");
                string body = await locations.Content.ReadAsStringAsync();
                HttpResponseMessage badKey = await client.GetAsync("v2/locations?apikey=BADAPIKEY");

                Assert.Equal(HttpStatusCode.OK, locations.StatusCode);
                Assert.Contains("\"locationID\":1,\"name\":\"Home\"", body);
                Assert.Contains("\"locationID\":2,\"name\":\"Cottage\"", body);
                Assert.Equal(4, body.Split("\"deviceID\":\"LCC-00D02DAB5CBE").Length - 1);
                Assert.Equal(HttpStatusCode.Unauthorized, badKey.StatusCode);
            }
            finally
            {
                try { if (!process.HasExited) process.Kill(); process.WaitForExit(10000); } catch { }
                try { Directory.Delete(directory, true); } catch { }
            }
        }
    }
}
