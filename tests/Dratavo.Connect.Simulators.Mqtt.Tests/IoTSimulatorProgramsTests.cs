using System.Collections.Concurrent;
using System.Text;
using System.Text.Json.Nodes;
using Dratavo.Connect.Simulators.Tests;
using MQTTnet;
using Xunit;

namespace Dratavo.Connect.Simulators.Mqtt.Tests;

/// <summary>
/// The standalone IoT simulator programs (091, 139, 140), each started as its README starts it
/// (its shipped settings file under the Connect data folder, the broker port changed) against
/// mosquitto on a free port: their devices come online and answer a request.
/// </summary>
public class IoTSimulatorProgramsTests
{
    [Fact]
    public async Task MqttPrintersProgramRunsItsPrinters()
    {
        await using var run = await ProgramRun.StartAsync("091_DratavoIoTSimulatorsMqttPrinters", "Dratavo.IoT.Simulators.Mqtt.Printers", "Simulators.Mqtt.Printers");
        var printers = await run.DevicesOnAsync("SOTICONNECT/clients/status/json/", 3);

        var request = new JsonObject { ["Id"] = "GetPrinterState", ["From"] = "tester", ["TransactionId"] = "7" };
        var answer = await run.AskAsync($"SOTICONNECT/clients/request/json/{printers[0]}", request.ToJsonString(), $"SOTICONNECT/clients/response/json/tester/{printers[0]}");
        Assert.Equal("SimPrinterState", answer["Id"]!.GetValue<string>());
        Assert.Equal("7", answer["TransactionId"]!.GetValue<string>());
    }

    [Fact]
    public async Task ZebraRfidProgramRunsItsReaders()
    {
        await using var run = await ProgramRun.StartAsync("139_DratavoIoTSimulators", "Dratavo.IoT.Simulators.Zebra.RFID", "Simulators.Mqtt.Rfid");
        var readers = await run.DevicesOnAsync("SOTICONNECT/clients/rfid/", 3);

        var answer = await run.AskAsync($"SOTICONNECT/clients/cmnd/{readers[0]}", """{"command":"get_config","command_id":"c1","payload":{}}""", $"SOTICONNECT/clients/resp/{readers[0]}");
        Assert.Equal("c1", answer["command_id"]!.GetValue<string>());
        Assert.Equal(0, answer["response"]!["code"]!.GetValue<int>());
    }

    [Fact]
    public async Task ZebraMqttRpcProgramRunsItsZdAndZqPrinters()
    {
        await using var run = await ProgramRun.StartAsync("140_DratavoIoTSimulatorsMqttRpcZebra", "Dratavo.IoT.Simulators.MqttRpc.Zebra", "Simulators.MqttRpc.Zebra");
        // Two ZD and two ZQ printers under the tenant "zebra".
        var printers = await run.DevicesOnAsync("zebra/", 4, "/connected");

        var answer = await run.AskAsync($"zebra/{printers[0]}/command", """{"id":5,"method":"no-such-method","params":{}}""", $"zebra/{printers[0]}/response");
        Assert.Equal(-32600, answer["error"]!["code"]!.GetValue<int>());
    }

    /// <summary>
    /// One program run: its own broker, a client subscribed to every topic, and the simulator
    /// process, all disposed together.
    /// </summary>
    private sealed class ProgramRun : IAsyncDisposable
    {
        private readonly MosquittoBroker broker = new();
        private readonly IMqttClient client = new MqttClientFactory().CreateMqttClient();
        private readonly ConcurrentQueue<(string Topic, string Body)> messages = new();
        private SimulatorProcess simulator;

        public static async Task<ProgramRun> StartAsync(string part, string assembly, string component)
        {
            var run = new ProgramRun();
            try
            {
                await run.RunAsync(part, assembly, component);
                return run;
            }
            catch
            {
                // A run that fails partway is disposed here so its broker and process do not
                // outlive the test, then the error is rethrown.
                await run.DisposeAsync();
                throw;
            }
        }

        private async Task RunAsync(string part, string assembly, string component)
        {
            // The handler is attached before the subscribe, so no message published while the
            // program starts is lost.
            client.ApplicationMessageReceivedAsync += e =>
            {
                messages.Enqueue((e.ApplicationMessage.Topic, Encoding.UTF8.GetString(e.ApplicationMessage.Payload)));
                return Task.CompletedTask;
            };
            await client.ConnectAsync(new MqttClientOptionsBuilder().WithTcpServer("127.0.0.1", broker.Port).Build());
            // "#" matches every topic, so device announcements and answers all end up in messages.
            await client.SubscribeAsync("#");

            var settings = JsonNode.Parse(File.ReadAllText(Path.Combine(SimulatorProcess.RepositoryRoot(), part, "appsettings.json")))!;
            // Only the broker port is overridden. Everything else comes from the program's shipped
            // settings.
            settings["AppSettings"]!["port"] = broker.Port;
            simulator = new SimulatorProcess(part, assembly, new Dictionary<string, byte[]>
            {
                [Path.Combine(SimulatorProcess.ConnectDataFolder, component, "Config", "appsettings.json")] = Encoding.UTF8.GetBytes(settings.ToJsonString()),
            });
            await simulator.WaitStartedAsync();
        }

        /// <summary>The ids of the devices that published on prefix + id + suffix, once there are count of them.</summary>
        public Task<List<string>> DevicesOnAsync(string prefix, int count, string suffix = "") => WaitForAsync(() =>
        {
            // An id is the part between prefix and suffix that holds no '/', so deeper subtopics
            // are not counted. For example, prefix "zebra/" with suffix "/connected" maps
            // "zebra/p1/connected" to "p1". An empty suffix gives ^0, the end of the topic.
            var ids = messages.Where(m => m.Topic.StartsWith(prefix) && m.Topic.EndsWith(suffix))
                .Select(m => m.Topic[prefix.Length..^suffix.Length]).Where(id => !id.Contains('/')).Distinct().ToList();
            // Returning null keeps polling. The list comes back only when exactly count distinct
            // ids have been seen.
            return ids.Count == count ? ids : null;
        });

        public async Task<JsonNode> AskAsync(string topic, string request, string answerTopic)
        {
            await client.PublishStringAsync(topic, request);
            // When nothing matches, FirstOrDefault on the tuple gives Body null, which keeps
            // WaitForAsync polling. The first message on answerTopic is the one read.
            return JsonNode.Parse(await WaitForAsync(() => messages.FirstOrDefault(m => m.Topic == answerTopic).Body))!;
        }

        private async Task<T> WaitForAsync<T>(Func<T> probe) where T : class
        {
            // 300 tries 100 ms apart, about 30 s, before failing with the program's output.
            for (var i = 0; i < 300; i++)
            {
                if (probe() is { } result) return result;
                await Task.Delay(100);
            }
            throw new TimeoutException("Nothing arrived; program output:\n" + simulator.Output);
        }

        public ValueTask DisposeAsync()
        {
            // simulator is null when setup failed before the process was made.
            client.Dispose();
            simulator?.Dispose();
            broker.Dispose();
            return ValueTask.CompletedTask;
        }
    }
}
