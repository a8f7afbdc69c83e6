/*
 * Fills in name, model and manufacturer for inventory devices by looking up their MAC addresses on
 * a MobiControl server. A client is built that checks the server certificate against the
 * configured CA certificate. A bearer token is obtained or renewed and cached in the Token field
 * across calls. Devices are then searched in batches of 20, with one filter query per batch.
 * Returned devices are matched back by standardized MAC and their data is copied onto every
 * inventory entry with that MAC. Failures are logged and never rethrown to the caller.
 */
using System.Net;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.NetworkInventory;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;

namespace Dratavo.Connect.MobicontrolIntegration;

public interface IMobiControlClient
{
    Task SearchMobiControlDevices(MobiControlConfig settings, List<InventoryDevice> inventoryDevices);
}

public class MobiControlClient : IMobiControlClient
{
    /// <summary>
    /// Get an instance of the logger based off this class name to assist with logging
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodInfo.GetCurrentMethod()!.DeclaringType!);

    /// <summary>
    /// Null until the first successful token request. It is reused by later calls on the same
    /// instance until IsExpired, and its RefreshToken is passed along when it is renewed.
    /// </summary>
    private WebToken Token;

    public async Task SearchMobiControlDevices(MobiControlConfig settings,
        List<InventoryDevice> inventoryDevices)
    {
        try
        {
            using var clientHandler = new HttpClientHandler();
            var certHandler = new CertificateHandler("MobiControlCertificateHandler");
            // The bytes are assumed to be non-null. If they are null or invalid, the exception
            // lands in the outer catch and no search runs.
            var toleratedCert = new X509Certificate2(settings.CertificateBytes!);

            certHandler.AddCACertificate(toleratedCert);
            clientHandler.ServerCertificateCustomValidationCallback = certHandler.VerifyCertificate;

            using var client = new HttpClient(clientHandler);

            // If token acquisition fails, Token is left null, so the next call tries again from
            // scratch.
            if (Token == null || Token.IsExpired)
            {
                var tokenEndpoint = settings.Url + "/api/token";
                Log.Debug("Requesting MobiControl token at {TokenEndpoint}", tokenEndpoint);
                Token = await new WebToken().GetToken(client, tokenEndpoint, settings.UserName, settings.Password,
                    settings.ClientId, settings.ClientSecret, Token?.RefreshToken);
                if (Token == null)
                {
                    Log.Error("Could not obtain token, request failed.");
                    return;
                }
            }

            var splitSize = 5;
            // 100 / 5 = 20 devices per chunk. For example, 45 devices give chunks of 20, 20 and 5.
            // Each MAC expands into several OR clauses in the query string.
            var batches = inventoryDevices.Chunk(100 / splitSize);

            foreach (var batch in batches)
            {
                // Batches run one after another. A batch that gets a failed status returns quietly
                // and later batches still run. An exception ends all remaining batches.
                await ExecuteDevicesSearch(client, settings, batch).ConfigureAwait(false);
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex,
                "Failed to search MobiControl Devices. MobiControl server configuration may be invalid or the server is down.");
        }
    }

    private async Task ExecuteDevicesSearch(HttpClient client, MobiControlConfig settings,
        InventoryDevice[] inventoryDevices)
    {
        // Devices with a blank MAC are skipped. Grouping by the standardized MAC means every
        // inventory entry sharing a MAC gets updated, while each MAC is queried only once.
        var inventoryDevicesMap = inventoryDevices
            .Where(x => !string.IsNullOrWhiteSpace(x.MacAddress))
            .GroupBy(x => MacAddressHelper.Standardize(x.MacAddress))
            .ToDictionary(x => x.Key, x => x.ToList());

        // The header is reset on the shared client for each batch, using the token checked in
        // SearchMobiControlDevices.
        client.DefaultRequestHeaders.Authorization =
            new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Token.AccessToken);

        var requestForResponse = new HttpRequestMessage
        {
            RequestUri = BuildUri(settings.Url, inventoryDevicesMap.Keys), Method = HttpMethod.Get
        };
        Log.Debug("Sending Request to MobiControl at {RequestRequestUri}", requestForResponse.RequestUri);
        var responseMessage = await client.SendAsync(requestForResponse).ConfigureAwait(false);
        Log.Debug("Status code: {ResponseStatusCode}, Reason: {ResponseReasonPhrase}", responseMessage.StatusCode,
            responseMessage.ReasonPhrase);
        if (!responseMessage.IsSuccessStatusCode)
        {
            Log.Error("Mobi Control Device Search request failed. Response status = {ResponseStatusCode}",
                responseMessage.StatusCode);
            return;
        }

        var responseContent = await responseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);
        // An empty body or a literal empty JSON array both mean no matches.
        if (string.IsNullOrWhiteSpace(responseContent) || responseContent.Equals("[]"))
        {
            Log.Debug("Mobi Control Device Search found no items");
            return;
        }

        var devices = System.Text.Json.JsonSerializer.Deserialize<List<MobiControlDevice>>(responseContent);
        if (devices == null)
        {
            Log.Error("Mobi Control Device Search response could not be parsed. Response = {ResponseContent}",
                responseContent);
            return;
        }

        Log.Debug("Found {McDevicesCount} / {Count} matching MobiControl devices", devices?.Count,
            inventoryDevicesMap.Count);
        foreach (var device in devices)
        {
            // The server's MAC is standardized the same way as the map keys, so the formats don't
            // need to match. Devices outside this batch are ignored.
            var macKey = MacAddressHelper.Standardize(device.MACAddress);
            if (inventoryDevicesMap.ContainsKey(macKey))
            {
                foreach (var inventoryDevice in inventoryDevicesMap[macKey])
                {
                    inventoryDevice.DeviceName = device.DeviceName;
                    inventoryDevice.Model = device.Model;
                    inventoryDevice.Manufacturer = device.Manufacturer;
                    inventoryDevice.ManagedIn = InventoryDeviceMangedIn.DratavoMobicontrol;
                }
            }
        }
    }

    private static Uri BuildUri(string baseUri, IEnumerable<string> macAddresses)
    {
        const string separator = @" OR ";
        var searchCriteria = macAddresses.SelectMany(MacAddressHelper.GetAllFormats).Select(x => $"MACAddress = '{x}'");
        var searchString = Uri.EscapeDataString(string.Join(separator, searchCriteria));
        var uriBuilder = new UriBuilder(baseUri);
        uriBuilder.Path = uriBuilder.Path.TrimEnd('/') + "/api/devices/search";
        uriBuilder.Query = $"filter={searchString}";

        return uriBuilder.Uri;
    }
}

/// <summary>
/// Deserialized with System.Text.Json defaults, which match property names case-sensitively, so the
/// JSON keys must match these names exactly.
/// </summary>
internal class MobiControlDevice
{
    public string MACAddress { get; set; }

    public string DeviceName { get; set; }

    public string Model { get; set; }

    public string Manufacturer { get; set; }
}
