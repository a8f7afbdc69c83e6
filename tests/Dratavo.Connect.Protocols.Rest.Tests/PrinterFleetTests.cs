using System.Net;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Tests;
using Dratavo.Connect.Simulators.Tests;
using Xunit;

namespace Dratavo.Connect.Protocols.Rest.Tests;

/// <summary>
/// The REST adapter program between the transaction engine (a stub server on 127.0.0.1) and the REST printer fleet
/// simulator (180): device actions over HTTP, the webhook receiver and the CSV bulk import.
/// </summary>
[Collection(AdapterTestCollection.Name)]
public class PrinterFleetTests : IClassFixture<GenericThermalFixture>, IDisposable
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(60);
    private readonly TestCertificates certs = new();
    private readonly GenericThermalFixture fleet;
    /// <summary>
    /// Kept in creation order; Dispose reverses it so each adapter stops before its server stub.
    /// </summary>
    private readonly List<IDisposable> running = [];

    public PrinterFleetTests(GenericThermalFixture fleet) => this.fleet = fleet;

    /// <summary>
    /// host:port of the simulator, used both as ApiIpAddress and as ApiInstanceId so actions find
    /// the registration.
    /// </summary>
    private string FleetAddress => fleet.Client.BaseAddress!.Authority;

    /// <summary>
    /// Starts the adapter against a transaction-engine stub and initializes the fleet API, registered at the given
    /// address when one is given.
    /// </summary>
    private async Task<(TransactionEngineStub Server, RestAdapterHost Adapter)> StartAsync(string fleetAddress = null)
    {
        // The stub must listen before the adapter starts, which then introduces itself to it.
        int port = RestAdapterHost.FreePort();
        var server = new TransactionEngineStub(certs, port);
        running.Add(server);
        RestAdapterHost.WriteSettings(certs, port);
        var adapter = RestAdapterHost.Start();
        running.Add(adapter);
        await adapter.Await(server.AdapterInfo, Wait);
        // The server names itself the boss, the connection the adapter's own messages (alerts, new devices) go to.
        var boss = await adapter.Await(server.Send(new InputNG("SyncManagementServersList") { TransactionId = 1, Resource = new JsonObject { ["ManagementServerBoss"] = $"127.0.0.1:{port}" } }), Wait);
        Assert.Equal("Success", boss.mid);

        var resource = PrinterFleetDefinitions.InitializeResource(RestAdapterHost.ComponentId, fleetAddress, GenericThermalFixture.User, GenericThermalFixture.Password);
        var initialized = await adapter.Await(server.Send(new InputNG("InitializeProtocol4") { TransactionId = 2, ApiId = PrinterFleetDefinitions.ApiId, Resource = resource }), Wait);
        // The adapter output is appended so a failed initialization shows the process log.
        Assert.True(initialized.mid == "Success", initialized.inputNgJson + adapter.Output);
        return (server, adapter);
    }

    [Fact]
    public async Task ADeviceActionIsCalledOnThePrinterAndItsAnswerReachesTheServer()
    {
        // The printer id comes from the simulator itself, so the reboot targets a device it knows.
        var printer = (await fleet.Client.GetFromJsonAsync<JsonNode>("printers"))!["GeneralInfo"]![0]!["DeviceId"]!.GetValue<string>();
        var (server, adapter) = await StartAsync(FleetAddress);

        var reboot = new InputNG("RebootPrinter") { TransactionId = 3, ApiId = PrinterFleetDefinitions.ApiId, ApiInstanceId = FleetAddress, DeviceId = printer };
        var answer = await adapter.Await(server.Send(reboot), Wait);

        Assert.True(answer.mid == "PrinterRebooted", answer.inputNgJson + adapter.Output);
        Assert.Contains($"Rebooted device with id {printer}.", answer.inputNgJson);
    }

    /// <summary>
    /// DiscoverDevices passes the user-management handler at the head of the chain and reaches the fleet; a request
    /// whose definition is a user-management one stays with that handler (its payload check answers).
    /// </summary>
    [Fact]
    public async Task ADiscoverDevicesRequestSendsTheFleetsPrintersAsNewDevices()
    {
        var printers = (await fleet.Client.GetFromJsonAsync<JsonNode>("printers"))!["GeneralInfo"]!.AsArray().Select(p => p!["DeviceId"]!.GetValue<string>());
        var (server, adapter) = await StartAsync(FleetAddress);

        var discover = await adapter.Await(server.Send(new InputNG("DiscoverDevices") { TransactionId = 3, ApiId = PrinterFleetDefinitions.ApiId, ApiInstanceId = FleetAddress }), Wait);
        Assert.True(discover.mid == "Success", discover.inputNgJson + adapter.Output);
        var newDevices = await adapter.Await(server.Received("NewDevices").Task, Wait);
        Assert.All(printers, id => Assert.Contains(id, newDevices.inputNgJson));

        var users = await adapter.Await(server.Send(new InputNG("ManageUsers") { TransactionId = 4, ApiId = PrinterFleetDefinitions.ApiId, ApiInstanceId = FleetAddress }), Wait);
        // ManageUsers is sent without a payload, so the user-management handler answers with its
        // payload check.
        Assert.Contains("Invalid or missing user management payload", users.inputNgJson);
    }

    [Fact]
    public async Task TheWebhookReceiverTurnsASignedNotificationIntoAMessageToTheServer()
    {
        var (server, adapter) = await StartAsync();
        // In the $$ raw string single braces are literal JSON and double braces interpolate.
        var body = $$"""{"subscriber_id":"{{PrinterFleetDefinitions.SubscriberId}}","event_id":"PAPER_OUT","device_id":"printer-7"}""";
        using var client = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator });

        // The receiver listens on https://*:5551 (RestMainEngineRunner); a push is signed with the subscriber's token.
        async Task<HttpStatusCode> PostAsync(string token)
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, "https://127.0.0.1:5551/api/v1/notifications") { Content = new StringContent(body) };
            // The signature is Base64 HMAC-SHA256 of the exact body bytes keyed with the token, so
            // the body must match byte for byte what StringContent sends.
            request.Headers.Add("X-Hook-Signature", Convert.ToBase64String(HMACSHA256.HashData(Encoding.UTF8.GetBytes(token), Encoding.UTF8.GetBytes(body))));
            return (await client.SendAsync(request)).StatusCode;
        }

        // The wrong token is tried first; only the second push is expected to become the ALARM
        // below.
        Assert.Equal(HttpStatusCode.Unauthorized, await PostAsync("not-the-token"));
        Assert.Equal(HttpStatusCode.OK, await PostAsync(PrinterFleetDefinitions.AccessToken));

        var alarm = await adapter.Await(server.Received("ALARM").Task, Wait);
        // did comes from device_id in the push.
        Assert.Equal("printer-7", alarm.did);
        Assert.Contains("PAPER_OUT", alarm.inputNgJson);
    }

    [Fact]
    public async Task ABulkImportedCsvRegistersTheFleetAndItsPrintersAreDiscovered()
    {
        var printers = (await fleet.Client.GetFromJsonAsync<JsonNode>("printers"))!["GeneralInfo"]!.AsArray().Select(p => p!["DeviceId"]!.GetValue<string>());
        var (server, adapter) = await StartAsync();
        // The second row has an invalid address; the start answer counts only the valid row and
        // the failure count stays 0.
        var csv = $"{FleetAddress},{GenericThermalFixture.User},{GenericThermalFixture.Password}\nnot an address!,admin,secret\n";
        var file = new FileType("fleet.csv", "text/csv", Encoding.UTF8.GetBytes(csv));

        var import = new InputNG("BulkImportDevices") { TransactionId = 3, ApiId = PrinterFleetDefinitions.ApiId, Resource = new JsonObject { ["InputFile"] = System.Text.Json.JsonSerializer.SerializeToNode(file) } };
        var started = await adapter.Await(server.Send(import), Wait);
        Assert.True(started.inputNgJson.Contains("Started bulk importing of 1 device(s)"), started.inputNgJson + adapter.Output);

        // PACustomAlert is the message that reports the finished import.
        var finished = await adapter.Await(server.Received("PACustomAlert").Task, Wait);
        Assert.Contains("\"BulkImportDevicesFailureCount\":0", finished.inputNgJson);
        // The imported registration is then discovered, so its printers arrive as new devices.
        var newDevices = await adapter.Await(server.Received("NewDevices").Task, Wait);
        Assert.All(printers, id => Assert.Contains(id, newDevices.inputNgJson));
    }

    /// <summary>
    /// The installer's --validate run on the fleet registered without a webhook subscriber: the adapter discovers the
    /// fleet's printers with the API's DiscoverDevices definition and finds the instance reachable.
    /// </summary>
    [Fact]
    public void ValidateDiscoversTheFleetsPrinters()
    {
        var key = RandomNumberGenerator.GetBytes(32);
        var protector = new Dratavo.Connect.Common.Encryption.NgAESDataProtector("secure pa validation data", key);
        var folder = Directory.CreateTempSubdirectory("rest-validate-").FullName;
        var input = Path.Combine(folder, "input.dat");
        var output = Path.Combine(folder, "out", "result.dat");
        var resource = PrinterFleetDefinitions.InitializeResource(null, FleetAddress, GenericThermalFixture.User, GenericThermalFixture.Password);
        File.WriteAllText(input, protector.Encrypt(new JsonObject { ["InitActions"] = new JsonArray(new JsonObject { ["ApiId"] = PrinterFleetDefinitions.ApiId, ["Resource"] = resource }) }.ToJsonString()));

        using var adapter = RestAdapterHost.Start("--validate", "--validate_inputFilePath", input, "--validate_outputFilePath", output, "--validate_encryptionKey", Convert.ToBase64String(key));
        Assert.True(adapter.WaitForExit(Wait, out var exitCode), adapter.Output);

        // The folder is deleted before the asserts so that a failing assert does not leave it
        // behind.
        var result = JsonNode.Parse(protector.Decrypt(File.ReadAllText(output))!)!;
        Directory.Delete(folder, true);
        Assert.True(exitCode == 0 && result["IsValid"]!.GetValue<bool>(), adapter.Output);
        // An absent map and an empty map both pass; only a non-empty object fails.
        Assert.True(result["UnreachableApiInstancesByApiIds"] is not JsonObject { Count: > 0 }, result.ToJsonString() + adapter.Output);
    }

    public void Dispose()
    {
        // Reversed so each adapter is disposed before the stub it talks to.
        running.Reverse();
        running.ForEach(r => r.Dispose());
        RestAdapterHost.DeleteSettings();
    }
}
