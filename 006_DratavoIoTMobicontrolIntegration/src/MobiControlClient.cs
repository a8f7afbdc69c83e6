/*
 * Enriches inventory devices with name, model and manufacturer data from a MobiControl server,
 * matched by MAC address. SearchMobiControlDevices builds an HTTP client that checks the server
 * certificate against a configured CA certificate. It then reuses or renews a bearer token kept on
 * the instance, and hands the inventory to ExecuteDevicesSearch in batches. Each batch becomes one
 * filtered GET request built by BuildUri, and the returned devices are copied onto every inventory
 * entry with the same standardized MAC. Failures are logged and never thrown to the caller.
 */
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.Common;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.IoT.ManagementServer.DataStructures.Settings;
using System.Net.Http.Headers;
using System.Net;
using Dratavo.IoT.Common.NetworkInventory;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;

namespace Dratavo.IoT.MobicontrolIntegration
{
    public interface IMobiControlClient
    {
        Task SearchMobiControlDevices(MobiControlConfig settings, List<InventoryDevice> inventoryDevices);
    }

    /// <summary>
    /// Deserialization target for one search result; with default JsonSerializer options the JSON
    /// keys must match these property names exactly, including case.
    /// </summary>
    internal class MobiControlDevice
    {
        public string MACAddress { get; set; }
        public string DeviceName { get; set; }
        public string Model { get; set; }
        public string Manufacturer { get; set; }
    }

    public class MobiControlClient : IMobiControlClient
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Kept across calls so a still-valid token is reused, and its refresh token can be offered
        /// when it expires.
        /// </summary>
        private WebToken Token;

        public async Task SearchMobiControlDevices(MobiControlConfig settings, List<InventoryDevice> inventoryDevices)
        {
            try
            {
                using (var handler = new HttpClientHandler())
                {
                    var cert = new CertificateHandler("MobiControlCertificateHandler");
                    // The server certificate is checked by the handler's callback against this CA
                    // certificate, built from the configured bytes.
                    var caCert = new X509Certificate2(settings.CertificateBytes);
                    cert.AddCACertificate(caCert);
                    handler.ServerCertificateCustomValidationCallback = cert.VerifyCertificate;

                    using (var client = new HttpClient(handler))
                    {
                        if (Token == null || Token.IsExpired)
                        {
                            var tokenUrl = $"{settings.Url}/api/token";
                            Log.Debug($"Requesting MobiControl token at {tokenUrl}");
                            // When there is no earlier token, the refresh token argument is null.
                            Token = await new WebToken().GetToken(client,
                                tokenUrl,
                                settings.UserName, settings.Password, settings.ClientId, settings.ClientSecret, Token?.RefreshToken).ConfigureAwait(false);

                            if (Token == null)
                            {
                                Log.Error("Could not obtain token, request failed.");
                                return;
                            }
                        }

                        int maxRequests = 5;
                        // Gives 20 devices per request, so 45 inventory devices are sent as
                        // batches of 20, 20 and 5, one after another.
                        int maxDevicesPerRequest = 100 / maxRequests;
                        foreach (var batch in inventoryDevices.Chunk(maxDevicesPerRequest))
                        {
                            await ExecuteDevicesSearch(client, settings, batch).ConfigureAwait(false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to search MobiControl Devices. MobiControl server configuration may be invalid or the server is down.", ex);
            }
        }

        private async Task ExecuteDevicesSearch(HttpClient client, MobiControlConfig settings, InventoryDevice[] inventoryDevices)
        {
            // Devices without a MAC are dropped, and entries sharing a standardized MAC are
            // grouped so that one match updates all of them.
            var inventoryDevicesMap = inventoryDevices
                .Where(x => !string.IsNullOrWhiteSpace(x.MacAddress))
                .GroupBy(x => MacAddressHelper.Standardize(x.MacAddress))
                .ToDictionary(x => x.Key, x => x.ToList());

            // Set again for each batch because the client and its default headers are shared
            // across batches.
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token.AccessToken);

            var request = new HttpRequestMessage()
            {
                RequestUri = BuildUri(settings.Url, inventoryDevicesMap.Keys),
                Method = HttpMethod.Get,
            };
            Log.Debug($"Sending Request to MobiControl at {request.RequestUri}");
            var response = await client.SendAsync(request).ConfigureAwait(false);
            Log.Debug($"Status code: {response.StatusCode}, Reason: {response.ReasonPhrase}");

            if (!response.IsSuccessStatusCode)
            {
                Log.Error($"Mobi Control Device Search request failed. Response status = {response.StatusCode}");
                return;
            }

            var responseBody = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            // A blank body or a literal empty JSON array means no matches, so there is nothing to
            // parse.
            if (string.IsNullOrWhiteSpace(responseBody) || responseBody.Equals("[]"))
            {
                Log.Debug("Mobi Control Device Search found no items");
                return;
            }

            var devices = JsonSerializer.Deserialize<List<MobiControlDevice>>(responseBody);
            // Deserialize yields null when the body is the JSON literal null.
            if (devices == null)
            {
                Log.Error($"Mobi Control Device Search response could not be parsed. Response = {responseBody}");
                return;
            }

            Log.Debug($"Found {devices?.Count} / {inventoryDevicesMap.Count} matching MobiControl devices");

            // Match the returned devices to the inventory to add additional details
            foreach (MobiControlDevice mobiControlDevice in devices)
            {
                string mobiControlMacAddress = MacAddressHelper.Standardize(mobiControlDevice.MACAddress);
                // Results are looked up by standardized MAC, the same key used to build the map,
                // so format differences between the server and the inventory don't prevent a
                // match.
                if (inventoryDevicesMap.ContainsKey(mobiControlMacAddress))
                {
                    foreach (InventoryDevice deviceToUpdate in inventoryDevicesMap[mobiControlMacAddress])
                    {
                        deviceToUpdate.DeviceName = mobiControlDevice.DeviceName;
                        deviceToUpdate.Model = mobiControlDevice.Model;
                        deviceToUpdate.Manufacturer = mobiControlDevice.Manufacturer;
                        // Marks the device as managed by MobiControl so other code can tell where
                        // its details came from.
                        deviceToUpdate.ManagedIn = InventoryDeviceMangedIn.MobiControlServer;
                    }
                }
            }
        }

        private static Uri BuildUri(string baseUri, IEnumerable<string> macAddresses)
        {
            string orSeperator = " OR ";
            // Each MAC is expanded into every format that GetAllFormats returns, giving one
            // equality clause per format. This lets the server match whichever format it stores,
            // with all the clauses joined by OR.
            var allMacAddresses = macAddresses.SelectMany(x => MacAddressHelper.GetAllFormats(x)).Select(x => $"MACAddress = '{x}'");
            // The whole filter expression is escaped as one value, so spaces, quotes and equals
            // signs reach the server as data.
            var queryString = Uri.EscapeDataString(string.Join(orSeperator, allMacAddresses));

            var uriBuilder = new UriBuilder(baseUri);
            uriBuilder.Path = uriBuilder.Path.TrimEnd('/') + "/api/devices/search";
            uriBuilder.Query = $"filter={queryString}";

            return uriBuilder.Uri;
        }
    }
}
