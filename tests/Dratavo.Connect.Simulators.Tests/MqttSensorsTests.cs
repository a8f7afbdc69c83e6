/*
 * Runs the MQTT sensor simulator as a separate process against a private mosquitto broker, with
 * its appsettings.json placed in the Connect data folder. One test subscribes to every client
 * topic and waits until three sensors have each sent both a state-of-charge reading and a
 * location. It then sends a system info request to one sensor and checks the reply on that
 * requester's response topic. Another test checks the program's startup output, and a theory
 * checks SensorState's heartbeat bounds directly. WaitForAsync polls for about 30 seconds and puts
 * the simulator's output into its timeout message.
 */
using System.Collections.Concurrent;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Dratavo.Connect.Simulators.Mqtt.Sensors.Model;
using MQTTnet;
using Xunit;

namespace Dratavo.Connect.Simulators.Tests;

/// <summary>
/// Job of 100: N sensors publish readings and locations to mosquitto and answer commands.
/// </summary>
public class MqttSensorsTests
{
    [Fact]
    public async Task SensorsPublishReadingsAndLocationsAndAnswerCommands()
    {
        using var broker = new MosquittoBroker();
        var messages = new ConcurrentQueue<(string Topic, JsonNode Body)>();
        using var client = new MqttClientFactory().CreateMqttClient();
        client.ApplicationMessageReceivedAsync += e =>
        {
            // Each payload is parsed as JSON on arrival; a concurrent queue is used because the
            // receive handler and the test's polling can run at the same time.
            messages.Enqueue((e.ApplicationMessage.Topic, JsonNode.Parse(Encoding.UTF8.GetString(e.ApplicationMessage.Payload))));
            return Task.CompletedTask;
        };
        await client.ConnectAsync(new MqttClientOptionsBuilder().WithTcpServer("127.0.0.1", broker.Port).Build());
        // The # wildcard subscribes to every topic below SOTICONNECT/clients, which covers both
        // the observation and response topics.
        await client.SubscribeAsync("SOTICONNECT/clients/#");

        var settings = new JsonObject
        {
            ["AppSettings"] = new JsonObject
            {
                ["server"] = "127.0.0.1", ["port"] = broker.Port, ["device_type"] = "DRATAVO@@MqttSensorSimulator@@1",
                ["number_of_devices"] = 3, ["parallel_multiplier"] = 1, ["ip_address_range_start"] = "10.10.0.1",
                ["fqdn_prefix"] = "sensor", ["fqdn_suffix"] = "local", ["fqdn_range_min"] = 1, ["fqdn_range_max"] = 10,
                ["alerts_period"] = 1, ["qos"] = 1, ["publishDelay"] = 1, ["keepAlive"] = "00:00:30",
            },
            ["Serilog"] = new JsonObject { ["WriteTo"] = new JsonArray(new JsonObject { ["Name"] = "Console" }) },
        };
        // The settings file is handed to SimulatorProcess under this path, pointing the simulator
        // at this broker and asking for three devices.
        var configFile = Path.Combine(SimulatorProcess.ConnectDataFolder, "Simulators.Mqtt.Sensors", "Config", "appsettings.json");
        using var simulator = new SimulatorProcess("100_DratavoConnectSimulatorsMqttSens", "Dratavo.Connect.Simulators.Mqtt.Sensors",
            new Dictionary<string, byte[]> { [configFile] = Encoding.UTF8.GetBytes(settings.ToJsonString()) });
        await simulator.WaitStartedAsync();

        // Every sensor sends a reading (state of charge) and a location on its observation topic.
        var observed = await WaitForAsync(() =>
        {
            // Groups observation messages by their From field and keeps each sensor that has sent
            // a StateOfCharge resource in one message and a latitude in any message.
            var bySensor = messages.Where(m => m.Topic.StartsWith("SOTICONNECT/clients/observations/json/"))
                .GroupBy(m => m.Body["From"]!.GetValue<string>())
                .Where(g => g.Any(m => m.Body["Resource"]?["StateOfCharge"] != null) && g.Any(m => m.Body["Resource"]?["latitude"] != null))
                .Select(g => g.Key).ToList();
            // Returning null keeps WaitForAsync polling until all three configured sensors
            // qualify.
            return bySensor.Count == 3 ? bySensor : null;
        }, simulator);

        var sensor = observed[0];
        // The From value tester becomes the segment after response/json in the reply topic, and
        // TransactionId 42 must come back unchanged.
        var request = new JsonObject { ["Id"] = "SimSensGetDeviceSystemInfo", ["From"] = "tester", ["TransactionId"] = "42" };
        await client.PublishStringAsync($"SOTICONNECT/clients/request/json/{sensor}", request.ToJsonString());

        // When nothing matches, FirstOrDefault on the tuple yields default, whose Body is null, so
        // polling continues.
        var answer = await WaitForAsync(() => messages.FirstOrDefault(m => m.Topic == $"SOTICONNECT/clients/response/json/tester/{sensor}").Body, simulator);
        Assert.Equal("SimSensInfo", answer["Id"]!.GetValue<string>());
        Assert.Equal("42", answer["TransactionId"]!.GetValue<string>());
        // The reply's DeviceId must name the sensor that the request topic addressed.
        Assert.Equal(sensor, answer["Resource"]!["Info"]!["DeviceId"]!.GetValue<string>());
    }

    [Fact]
    public async Task StartupLinesOfTheProgramReachTheConfiguredLog()
    {
        using var broker = new MosquittoBroker();
        var settings = new JsonObject
        {
            ["AppSettings"] = new JsonObject
            {
                ["server"] = "127.0.0.1", ["port"] = broker.Port, ["device_type"] = "DRATAVO@@MqttSensorSimulator@@1",
                ["number_of_devices"] = 1, ["parallel_multiplier"] = 1, ["ip_address_range_start"] = "10.10.0.1",
                ["fqdn_prefix"] = "sensor", ["fqdn_suffix"] = "local", ["fqdn_range_min"] = 1, ["fqdn_range_max"] = 10,
                ["alerts_period"] = 1, ["qos"] = 1, ["publishDelay"] = 1, ["keepAlive"] = "00:00:30",
            },
            ["Serilog"] = new JsonObject { ["WriteTo"] = new JsonArray(new JsonObject { ["Name"] = "Console" }) },
        };
        var configFile = Path.Combine(SimulatorProcess.ConnectDataFolder, "Simulators.Mqtt.Sensors", "Config", "appsettings.json");
        using var simulator = new SimulatorProcess("100_DratavoConnectSimulatorsMqttSens", "Dratavo.Connect.Simulators.Mqtt.Sensors",
            new Dictionary<string, byte[]> { [configFile] = Encoding.UTF8.GetBytes(settings.ToJsonString()) });
        await simulator.WaitStartedAsync();

        // The startup line names the server and port from the written settings, and it must appear
        // in the captured console output.
        Assert.Contains($"Will use server at 127.0.0.1:{broker.Port}", simulator.Output);
    }

    [Theory]
    [InlineData(0, false)]
    [InlineData(1, true)]
    [InlineData(1439, true)]
    [InlineData(1440, false)]
    public void HeartbeatIsAcceptedOnlyBetweenOneAnd1439(int heartbeat, bool accepted)
    {
        // Starts from a heartbeat of 10, so a refused update shows up as the value staying at 10.
        var state = new SensorState { Settings = new Settings(10) };

        Assert.Equal(accepted, state.TryUpdateSettings(new Settings(heartbeat), out var message));
        Assert.Equal(accepted ? heartbeat : 10, state.Settings.Heartbeat);
        // An accepted update returns an empty message, while a refused one returns a non-empty
        // message.
        Assert.Equal(accepted, message.Length == 0);
    }

    private static async Task<T> WaitForAsync<T>(Func<T> probe, SimulatorProcess simulator) where T : class
    {
        // 300 tries 100 ms apart give a wait of about 30 seconds.
        for (var i = 0; i < 300; i++)
        {
            // The first non-null probe result ends the wait.
            if (probe() is { } result) return result;
            await Task.Delay(100);
        }
        throw new TimeoutException("Nothing arrived; simulator output:\n" + simulator.Output);
    }
}
