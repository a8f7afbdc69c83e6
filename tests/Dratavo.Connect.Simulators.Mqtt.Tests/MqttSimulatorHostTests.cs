using System.Collections.Concurrent;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;
using Dratavo.Connect.Simulators.Tests;
using MQTTnet;
using Xunit;

namespace Dratavo.Connect.Simulators.Mqtt.Tests;

/// <summary>
/// 181 started as its README starts it (settings under the Connect data folder, HTTPS certificate
/// and encryption certificate made here), against mosquitto on a free port; every device kind on.
/// </summary>
public sealed class SimulatorHostFixture : IDisposable
{
    public MosquittoBroker Broker { get; } = new();
    public SimulatorProcess Simulator { get; }
    public ConcurrentQueue<(string Topic, string Body)> Messages { get; } = new();
    public IMqttClient Client { get; }
    public int HttpPort { get; } = SimulatorProcess.FreePort();
    // The TCP printer port settings are 16-bit signed numbers, so below the ephemeral range.
    public int PlainTcpPort { get; } = LowFreePort();

    public SimulatorHostFixture()
    {
        Client = new MqttClientFactory().CreateMqttClient();
        Client.ApplicationMessageReceivedAsync += e =>
        {
            Messages.Enqueue((e.ApplicationMessage.Topic, Encoding.UTF8.GetString(e.ApplicationMessage.Payload)));
            return Task.CompletedTask;
        };
        // A constructor cannot await, so connecting and subscribing block on their results.
        Client.ConnectAsync(new MqttClientOptionsBuilder().WithTcpServer("127.0.0.1", Broker.Port).Build()).GetAwaiter().GetResult();
        Client.SubscribeAsync("#").GetAwaiter().GetResult();

        var folder = Path.Combine(SimulatorProcess.ConnectDataFolder, "Simulators.Mqtt");
        var tlsFile = Path.Combine(folder, "Certificates", "simulators-mqtt-test.pfx");
        using var tls = SelfSigned("CN=127.0.0.1");
        using var encryption = SelfSigned("CN=SimulatorsMqttEncryption");
        // A random 32-byte key is wrapped with the encryption certificate's public key. The pfx
        // password is the lowercase hex SHA-512 of the base64 wrapped key. No secured values are
        // written here, so the raw key is not kept.
        var keySecured = Convert.ToBase64String(encryption.GetRSAPublicKey()!.Encrypt(RandomNumberGenerator.GetBytes(32), RSAEncryptionPadding.OaepSHA512));
        var pfxPassword = Convert.ToHexStringLower(SHA512.HashData(Encoding.UTF8.GetBytes(keySecured)));

        var settings = JsonNode.Parse(File.ReadAllText(Path.Combine(SimulatorProcess.RepositoryRoot(), "181_DratavoConnectSimulatorsMqtt", "appsettings.json")))!;
        var app = settings["AppSettings"]!;
        app["Port"] = HttpPort;
        app["Cert"] = tlsFile;
        app["EncryptionKeySecured"] = keySecured;
        app["softwarErrorAlertsEnabled"] = true;
        // Software-error alerts are turned on with a 1 s period, so the alert tests see them
        // within their wait.
        app["softwarErrorAlertsPeriod"] = 1;
        app["mqttServer"]!["mqttPort"] = Broker.Port;
        app["tcpConfig"]!["portMinPlainTcpDevices"] = PlainTcpPort;
        // The TLS printer range gets its own low port, separate from the plain one.
        app["tcpConfig"]!["portMinTlsTcpDevices"] = LowFreePort();

        Simulator = new SimulatorProcess("181_DratavoConnectSimulatorsMqtt", "Dratavo.Connect.Simulators.Mqtt", new Dictionary<string, byte[]>
        {
            [Path.Combine(folder, "Config", "appsettings.json")] = Encoding.UTF8.GetBytes(settings.ToJsonString()),
            [tlsFile] = tls.Export(X509ContentType.Pkcs12, ""),
            [Path.Combine(folder, "Certificates", "encryption-certificate.pfx")] = encryption.Export(X509ContentType.Pkcs12, pfxPassword),
        });
        // A constructor that throws leaves no object for xUnit to dispose. The client, process and
        // broker are therefore released here before rethrowing.
        try
        {
            Simulator.WaitStartedAsync().GetAwaiter().GetResult();
        }
        catch
        {
            Dispose();
            throw;
        }
    }

    /// <summary>
    /// Probes a random low port by binding it on all interfaces and releasing it. The port is only
    /// known to be free at the moment of the probe.
    /// </summary>
    private static int LowFreePort()
    {
        while (true)
        {
            var port = Random.Shared.Next(20000, 32000);
            try
            {
                var listener = new TcpListener(System.Net.IPAddress.Any, port);
                listener.Start();
                listener.Stop();
                return port;
            }
            catch (SocketException)
            {
            }
        }
    }

    private static X509Certificate2 SelfSigned(string subject)
    {
        using var rsa = RSA.Create(2048);
        var request = new CertificateRequest(subject, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        // Validity starts a day back, so a small clock difference cannot make the certificate not
        // yet valid.
        return request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
    }

    public async Task<T> WaitForAsync<T>(Func<T> probe) where T : class
    {
        // 300 tries 100 ms apart, about 30 s.
        for (var i = 0; i < 300; i++)
        {
            if (probe() is { } result) return result;
            await Task.Delay(100);
        }
        throw new TimeoutException("Nothing arrived; simulator output:\n" + Simulator.Output);
    }

    /// <summary>The id that ends the first topic starting with the given prefix.</summary>
    public Task<string> DeviceOnAsync(string topicPrefix) =>
        WaitForAsync(() => Messages.Where(m => m.Topic.StartsWith(topicPrefix)).Select(m => m.Topic[topicPrefix.Length..].Split('/')[0]).FirstOrDefault());

    public void Dispose()
    {
        Client.Dispose();
        Simulator.Dispose();
        Broker.Dispose();
    }
}

/// <summary>
/// All tests share one running simulator through the class fixture, so state set by one test is
/// seen by the others.
/// </summary>
public class MqttSimulatorHostTests(SimulatorHostFixture host) : IClassFixture<SimulatorHostFixture>
{
    [Fact]
    public async Task MqttPrintersPublishStateAndAlertsAndAnswerActions()
    {
        var printer = await host.DeviceOnAsync("SOTICONNECT/clients/status/json/");
        // Waits until the printer has published on its alert topic at least once.
        await host.WaitForAsync(() => host.Messages.FirstOrDefault(m => m.Topic == $"SOTICONNECT/clients/alerts/json/{printer}").Body);

        var request = new JsonObject { ["Id"] = "GetPrinterState", ["From"] = "tester", ["TransactionId"] = "7" };
        await host.Client.PublishStringAsync($"SOTICONNECT/clients/request/json/{printer}", request.ToJsonString());

        var answer = JsonNode.Parse(await host.WaitForAsync(() => host.Messages.FirstOrDefault(m => m.Topic == $"SOTICONNECT/clients/response/json/tester/{printer}").Body))!;
        Assert.Equal("SimPrinterState", answer["Id"]!.GetValue<string>());
        Assert.Equal("7", answer["TransactionId"]!.GetValue<string>());
    }

    [Fact]
    public async Task MqttPrintersSendOneSuccessAlertPerInstall()
    {
        var printer = await host.DeviceOnAsync("SOTICONNECT/clients/status/json/");
        // "AQID" is base64 for bytes 1, 2, 3, which matches size 3 and the hash computed over
        // those same bytes.
        var file = new JsonObject { ["name"] = "fw.bin", ["type"] = "application/octet-stream", ["content"] = "AQID", ["size"] = 3, ["hash"] = Convert.ToBase64String(SHA256.HashData(new byte[] { 1, 2, 3 })) };
        var request = new JsonObject { ["Id"] = "InstallPackage", ["From"] = "installer", ["TransactionId"] = "9", ["Resource"] = new JsonObject { ["File"] = file, ["Type"] = "App" } };
        await host.Client.PublishStringAsync($"SOTICONNECT/clients/request/json/{printer}", request.ToJsonString());

        bool Installed((string Topic, string Body) m) => m.Topic == $"SOTICONNECT/clients/alerts/json/{printer}" && m.Body.Contains("Installation success");
        await host.WaitForAsync(() => host.Messages.FirstOrDefault(Installed).Body);
        // The install takes two alert periods (1 s here); a repeating timer would report it again.
        await Task.Delay(5000);
        // Exactly one success alert for the one install.
        Assert.Single(host.Messages, Installed);
    }

    [Fact]
    public async Task ZebraRpcPrintersAnswerCommands()
    {
        // The topic is "zebra/<id>/connected", so segment 1 is the id.
        var printer = await host.WaitForAsync(() => host.Messages.Where(m => m.Topic.StartsWith("zebra/") && m.Topic.EndsWith("/connected")).Select(m => m.Topic.Split('/')[1]).FirstOrDefault());

        await host.Client.PublishStringAsync($"zebra/{printer}/command", """{"id":5,"method":"no-such-method","params":{}}""");

        var answer = JsonNode.Parse(await host.WaitForAsync(() => host.Messages.FirstOrDefault(m => m.Topic == $"zebra/{printer}/response").Body))!;
        // -32600 is the JSON-RPC Invalid Request code, returned here for an unknown method.
        Assert.Equal(-32600, answer["error"]!["code"]!.GetValue<int>());
    }

    [Fact]
    public async Task RfidReadersPublishStateAndAnswerGetConfig()
    {
        var reader = await host.DeviceOnAsync("SOTICONNECT/clients/rfid/");

        await host.Client.PublishStringAsync($"SOTICONNECT/clients/cmnd/{reader}", """{"command":"get_config","command_id":"c1","payload":{}}""");

        var answer = JsonNode.Parse(await host.WaitForAsync(() => host.Messages.FirstOrDefault(m => m.Topic == $"SOTICONNECT/clients/resp/{reader}").Body))!;
        Assert.Equal("c1", answer["command_id"]!.GetValue<string>());
        Assert.Equal(0, answer["response"]!["code"]!.GetValue<int>());
        Assert.NotNull(answer["payload"]!["wifiConfig"]);
    }

    [Fact]
    public async Task RfidReadersAnswerARequestTheyCannotHandleWithAnError()
    {
        // The other reader than the get_config case's, so each case reads its own answer.
        var first = await host.DeviceOnAsync("SOTICONNECT/clients/rfid/");
        var reader = await host.WaitForAsync(() => host.Messages.Where(m => m.Topic.StartsWith("SOTICONNECT/clients/rfid/")).Select(m => m.Topic["SOTICONNECT/clients/rfid/".Length..].Split('/')[0]).FirstOrDefault(id => id != first));

        await host.Client.PublishStringAsync($"SOTICONNECT/clients/cmnd/{reader}", """{"command":"install_certificate","command_id":"c2","payload":{}}""");

        var answer = JsonNode.Parse(await host.WaitForAsync(() => host.Messages.FirstOrDefault(m => m.Topic == $"SOTICONNECT/clients/resp/{reader}").Body))!;
        Assert.Equal("c2", answer["command_id"]!.GetValue<string>());
        Assert.Equal(101, answer["response"]!["code"]!.GetValue<int>());
    }

    [Fact]
    public async Task TcpPrintersAnswerDeviceQueriesOnTheirPort()
    {
        // The TCP servers start once the devices are made, shortly after the host.
        using var client = await host.WaitForAsync(() =>
        {
            var c = new TcpClient();
            // A refused connect returns null so WaitForAsync retries. The failed client is
            // disposed on every try.
            try { c.Connect("127.0.0.1", host.PlainTcpPort); return c; }
            catch (SocketException) { c.Dispose(); return null; }
        });
        var stream = client.GetStream();
        // The query is "{}" followed by an object of the keys asked for with null values, ended by
        // CRLF.
        await stream.WriteAsync(Encoding.UTF8.GetBytes("{}{\"device.unique_id\":null,\"device.product_name\":null}\r\n"));

        var buffer = new byte[4096];
        // The read is bounded at 20 s, so a silent server fails the test instead of hanging it.
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(20));
        var read = await stream.ReadAsync(buffer, timeout.Token);
        Assert.Contains("device.unique_id", Encoding.UTF8.GetString(buffer, 0, read));
    }

    /// <summary>
    /// The reply is compared whole, so it must carry no trailing line break.
    /// </summary>
    [Theory]
    [InlineData("! U1 getvar \"device.friendly_name\"", "30")]
    [InlineData("hello", "Error: Could not Perform Action ")]
    public async Task TcpPrintersAnswerGetvarAndRefuseUnknownText(string query, string reply)
    {
        using var client = await host.WaitForAsync(() =>
        {
            var c = new TcpClient();
            try { c.Connect("127.0.0.1", host.PlainTcpPort); return c; }
            catch (SocketException) { c.Dispose(); return null; }
        });
        var stream = client.GetStream();
        await stream.WriteAsync(Encoding.UTF8.GetBytes(query + "\r\n"));

        var buffer = new byte[4096];
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(20));
        var read = await stream.ReadAsync(buffer, timeout.Token);
        Assert.Equal(reply, Encoding.UTF8.GetString(buffer, 0, read));
    }

    [Fact]
    public async Task TestEndpointsListDevicesAndExportTcpBulkImportCsv()
    {
        // The callback accepts the fixture's self-signed certificate.
        using var http = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = (_, _, _, _) => true });
        var baseUrl = $"https://127.0.0.1:{host.HttpPort}/";

        // Devices are made in the background after the host starts.
        var ids = await host.WaitForAsync(() =>
        {
            // .Result wraps request failures in AggregateException. Catching it, and returning
            // null until six devices are listed, keeps polling.
            try { return JsonNode.Parse(http.GetStringAsync(baseUrl + "test/getid").Result)!.AsArray() is { Count: 6 } all ? all : null; }
            catch (AggregateException) { return null; }
        });

        var csv = await http.GetStringAsync(baseUrl + "test/tcpDevicesBulkImport");
        // Trim strips a leading byte order mark. TrimEntries also removes the \r of CRLF line
        // ends.
        var lines = csv.Trim('\uFEFF').Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        Assert.Equal("address,useTls", lines[0]);
        // lines[1..] skips the header row.
        Assert.Contains($"127.0.0.1:{host.PlainTcpPort},False", lines[1..]);
    }
}
