using System.Collections.Concurrent;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using Xunit;

namespace Dratavo.Connect.Simulators.Tests;

/// <summary>
/// Jobs of 180, the REST printer fleet, against the running program.
/// </summary>
public class GenericThermalTests : IClassFixture<GenericThermalFixture>
{
    private readonly GenericThermalFixture sim;
    private HttpClient Client => sim.Client;

    public GenericThermalTests(GenericThermalFixture fixture) => sim = fixture;

    [Fact]
    public async Task BasicAuthRefusesAWrongPassword()
    {
        // A per-request header replaces the default one, so only the password differs from the
        // working call below.
        using var wrong = new HttpRequestMessage(HttpMethod.Get, "printers");
        wrong.Headers.Authorization = GenericThermalFixture.Basic(GenericThermalFixture.User, "not-the-password");

        Assert.Equal(HttpStatusCode.Unauthorized, (await Client.SendAsync(wrong)).StatusCode);
        // The default credentials succeed right after, so the 401 was caused by the password
        // alone.
        Assert.Equal(HttpStatusCode.OK, (await Client.GetAsync("printers")).StatusCode);
    }

    [Fact]
    public async Task PrintersAnswerStateInfoFilesAndCommands()
    {
        // GenericPrinters waits until at least two printers are listed.
        var id = (await GenericPrinters())[0];

        var state = await Get($"printers/{id}");
        Assert.Equal(id, state["Device"]!["GeneralInfo"]!["DeviceId"]!.GetValue<string>());
        Assert.Equal(id, (await Get($"printers/{id}/info"))["Device"]!["GeneralInfo"]!["DeviceId"]!.GetValue<string>());
        Assert.NotEmpty((await Get($"printers/{id}/files"))["Device"]!["Folder"]!["Files"]!.AsArray());

        var reboot = await Post($"printers/{id}/cmd/reboot", new JsonObject());
        Assert.Contains(id, reboot["Success"]!.GetValue<string>());
        Assert.Null(reboot["Error"]);
    }

    [Fact]
    public async Task AnUnknownPrinterGetsAnErrorBodyForADownload()
    {
        // The URL is never expected to serve anything; the error has to name the unknown printer.
        var answer = await Post("printers/no-such-printer/cmd/downloadFile", new JsonObject { ["Url"] = "http://127.0.0.1:9/file.bin" });

        Assert.Null(answer["Success"]);
        Assert.Contains("no-such-printer", answer["Error"]!["ErrorMessage"]!.GetValue<string>());
    }

    [Fact]
    public async Task BluetoothPrintersNeedTheOAuthTokenAndQueueActions()
    {
        // The token is requested through Client, with Basic credentials. The bearer client starts
        // with no auth header.
        var token = (await (await Client.PostAsync("v3/oauth2/token", null)).Content.ReadFromJsonAsync<JsonNode>())!["access_token"]!.GetValue<string>();
        using var bearer = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator })
        {
            BaseAddress = Client.BaseAddress,
        };

        // Without the bearer token the list is refused.
        Assert.Equal(HttpStatusCode.Unauthorized, (await bearer.GetAsync("v3/list")).StatusCode);

        bearer.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        var printers = (await bearer.GetFromJsonAsync<JsonNode>("v3/list"))!["value"]!["printers"]!.AsArray();
        var serial = printers[0]!["serialNumber"]!.GetValue<string>();
        var restart = (await (await bearer.PostAsJsonAsync($"v3/printer/{serial}/aepdm/action/restart/queue", new JsonObject())).Content.ReadFromJsonAsync<JsonNode>())!;

        Assert.True(restart["success"]!.GetValue<bool>());
        Assert.False(string.IsNullOrEmpty(restart["value"]!["aepDmOperationToken"]!.GetValue<string>()));
    }

    [Fact]
    public async Task SatoPrintersAnswerInfoSettingsAndControls()
    {
        var serial = (await Get("v1/info/generalInfo"))["GeneralInfo"]![0]!["serial"]!.GetValue<string>();

        Assert.Equal(serial, (await Get($"v1/{serial}/info"))["generalInfo"]!["serial"]!.GetValue<string>());
        Assert.NotNull((await Get($"v1/{serial}/settings"))["success"]);
        Assert.Equal("Test print successful", (await Get($"v1/{serial}/control/testPrint"))["success"]!.GetValue<string>());
    }

    [Fact]
    public async Task EpsonAgentListsDevicesAndTakesSubscriptions()
    {
        var all = (await Get("api/v1/device/PIC/alldevices"))["AllDevices"]!.AsArray();
        Assert.True(all.Count > 1);

        var subscribe = new JsonObject { ["Subscribe"] = new JsonObject { ["AccessToken"] = "token", ["CallbackURL"] = "http://127.0.0.1:9/epson" } };
        var result = await Post("api/v1/agent", subscribe);
        Assert.True(result["result"]!["success"]!.GetValue<bool>());
        // Removes the subscriber so channel 1 is left as it was for the other tests.
        await Client.DeleteAsync($"channels/1/subscribers/{result["result"]!["subscriberUuid"]!.GetValue<string>()}");
    }

    [Fact]
    public async Task WebhookSubscribersReceiveSignedPushesAndFailureSettingsFailTheNextDownload()
    {
        using var hook = new WebhookReceiver();
        // Both URLs hit the same listener: the POST callback is queued as a push, and the GET for
        // file.bin gives the download something to fetch.
        var subscriber = await Post("channels/1/subscribers", new JsonObject { ["AccessToken"] = "hook-token", ["CallbackUrl"] = hook.Url + "hook" });
        var id = (await GenericPrinters())[0];
        try
        {
            await Post($"printers/{id}/cmd/downloadFile", new JsonObject { ["Url"] = hook.Url + "file.bin" });
            var success = await hook.NextAsync(sim);
            Assert.Equal("FILE_DOWNLOAD_SUCCESS", success.Body["event_id"]!.GetValue<string>());
            Assert.Equal(id, success.Body["device_id"]!.GetValue<string>());
            // The signature is base64 HMAC-SHA256 over the raw body bytes, keyed with the
            // subscriber's access token. It must be checked against Raw, not against re-serialized
            // JSON.
            Assert.Equal(Convert.ToBase64String(HMACSHA256.HashData(Encoding.UTF8.GetBytes("hook-token"), Encoding.UTF8.GetBytes(success.Raw))), success.Signature);

            // Fails once after one step and does not recur, so the next download is the one that
            // fails.
            var failOnce = new JsonObject { ["simulateRecurringFileDownloadFailure"] = false, ["simulateFileDownloadFailureOnceAfterSteps"] = 1 };
            Assert.Equal(HttpStatusCode.NoContent, (await Client.PutAsJsonAsync("api/v1/genericthermal/failure/download", failOnce)).StatusCode);
            Assert.Equal(1, (await Get("api/v1/genericthermal/failure/download"))["simulateFileDownloadFailureOnceAfterSteps"]!.GetValue<int>());

            await Post($"printers/{id}/cmd/downloadFile", new JsonObject { ["Url"] = hook.Url + "file.bin" });
            Assert.Equal("FILE_DOWNLOAD_FAILURE", (await hook.NextAsync(sim)).Body["event_id"]!.GetValue<string>());
        }
        finally
        {
            // Resets the failure setting and removes the subscriber even when an assert fails,
            // since the simulator is shared.
            await Client.PutAsJsonAsync("api/v1/genericthermal/failure/download", new JsonObject { ["simulateRecurringFileDownloadFailure"] = false });
            await Client.DeleteAsync($"channels/1/subscribers/{subscriber["SubscriberUuid"]!.GetValue<string>()}");
        }
    }

    [Fact]
    public async Task ActionFailureModeTurnsACommandIntoAnError()
    {
        // Uses the second printer, leaving the first to the other tests.
        var id = (await GenericPrinters())[1];
        // The first shutdown succeeds, so the later error can only come from the failure mode
        // switched on in between.
        Assert.Null((await Post($"printers/{id}/cmd/shutdown", new JsonObject()))["Error"]);

        Assert.Equal(HttpStatusCode.OK, (await Client.GetAsync("test/setActionFailureMode?messageId=Device_ShutdownDevice")).StatusCode);
        var failed = await Post($"printers/{id}/cmd/shutdown", new JsonObject());

        Assert.Null(failed["Success"]);
        Assert.Equal("Action Error simulation Enabled For this action", failed["Error"]!["ErrorMessage"]!.GetValue<string>());
    }

    private async Task<List<string>> GenericPrinters()
    {
        // Up to 100 polls 100 ms apart, about 10 s. Printers appear only some time after the host
        // starts.
        for (var i = 0; i < 100; i++)
        {
            // GeneralInfo may be absent before any printer exists; ?. turns that into another
            // poll.
            var info = (await Get("printers"))["GeneralInfo"]?.AsArray();
            if (info is { Count: >= 2 }) return info.Select(d => d!["DeviceId"]!.GetValue<string>()).ToList();
            await Task.Delay(100);
        }
        throw new TimeoutException("No printers:\n" + sim.Output);
    }

    private async Task<JsonNode> Get(string path)
    {
        var response = await Client.GetAsync(path);
        // Checking the status first puts the path and code in the failure message.
        Assert.True(response.IsSuccessStatusCode, $"GET {path}: {response.StatusCode}");
        return (await response.Content.ReadFromJsonAsync<JsonNode>())!;
    }

    private async Task<JsonNode> Post(string path, JsonNode body)
    {
        var response = await Client.PostAsJsonAsync(path, body);
        Assert.True(response.IsSuccessStatusCode, $"POST {path}: {response.StatusCode}");
        return (await response.Content.ReadFromJsonAsync<JsonNode>())!;
    }

    /// <summary>
    /// A subscriber's callback (POST) and a file to download (GET) on 127.0.0.1.
    /// </summary>
    private sealed class WebhookReceiver : IDisposable
    {
        private readonly HttpListener listener = new();
        private readonly BlockingCollection<(string Raw, string Signature)> pushes = new();

        public string Url { get; } = $"http://127.0.0.1:{SimulatorProcess.FreePort()}/";

        public WebhookReceiver()
        {
            listener.Prefixes.Add(Url);
            listener.Start();
            // Serve runs in the background until the listener closes.
            _ = Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // GetContextAsync throws once the listener is closed, which ends the loop.
                try { context = await listener.GetContextAsync(); }
                catch { return; }
                if (context.Request.HttpMethod == "POST")
                {
                    using var reader = new StreamReader(context.Request.InputStream);
                    // The body is kept as the exact text received, so the signature can be checked
                    // against it.
                    pushes.Add((await reader.ReadToEndAsync(), context.Request.Headers["X-Hook-Signature"]));
                }
                else
                {
                    await context.Response.OutputStream.WriteAsync("firmware"u8.ToArray());
                }
                // Both branches end by closing the response; otherwise the caller keeps waiting
                // for it.
                context.Response.Close();
            }
        }

        public async Task<(JsonNode Body, string Raw, string Signature)> NextAsync(GenericThermalFixture sim)
        {
            // Takes the next push in arrival order, waiting up to 30 s. On timeout, the simulator
            // output is included.
            if (!pushes.TryTake(out var push, TimeSpan.FromSeconds(30))) throw new TimeoutException("No push:\n" + sim.Output);
            return (JsonNode.Parse(push.Raw)!, push.Raw, push.Signature);
        }

        public void Dispose() => listener.Close();
    }
}
