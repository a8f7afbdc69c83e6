using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace Dratavo.IoT.Programs.Tests
{
    public class HueSimulatorTests
    {
        /// <summary>
        /// Started as a console program, the simulator makes the lights of the shipped deviceConfig
        /// (2 dimmable, 3 extended colour, ids from startIndex 1), answers through its OWIN pipeline
        /// (logger, Web API: no controller, so 404 with Web API's message) and saves the lights on "quit".
        /// </summary>
        [Fact]
        public async Task SimulatorAnswersThroughItsPipelineAndSavesTheConfiguredLightsOnQuit()
        {
            int port = MonoProgram.FreePort();
            using var simulator = new MonoProgram("HueSimulatorDirectory", "mono", $"Dratavo.IoT.Simulators.Hue.exe -test serverUrl=http://127.0.0.1:{port}/");
            Assert.True(simulator.WaitForOutput("Startup Successful", 90), "the simulator did not start:\n" + simulator.Output);

            using var http = new HttpClient();
            var response = await http.GetAsync($"http://127.0.0.1:{port}/api/newdeveloper/lights");
            Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
            Assert.Contains("No HTTP resource was found that matches the request URI", await response.Content.ReadAsStringAsync());

            simulator.Process.StandardInput.WriteLine("quit");
            Assert.True(simulator.WaitForExit(30), "the simulator did not quit:\n" + simulator.Output);
            Assert.Equal(0, simulator.Process.ExitCode);

            using var lights = JsonDocument.Parse(System.IO.File.ReadAllText(System.IO.Path.Combine(simulator.Directory, "HueDevices.json")));
            var saved = lights.RootElement.EnumerateObject().ToList();
            Assert.Equal(new[] { "1", "2", "3", "4", "5" }, saved.Select(light => light.Name));
            Assert.Equal(new[] { "Dimmable light", "Dimmable light", "Extended color light", "Extended color light", "Extended color light" },
                saved.Select(light => light.Value.GetProperty("Type").GetString()));
            Assert.Equal("extendedColorLight5", saved[4].Value.GetProperty("Uniqueid").GetString());
        }
    }
}
