/*
 * Records the webhook receiver's health in a shared dictionary under the key "WebhookReceiver-"
 * plus the PA component id. It fetches a HealthCheckState as JSON from the callback URL. When the
 * reported component id differs from the expected one, it asks the local receiver instead. A
 * missing address or a request that throws leaves a failure entry for that key.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.HealthCheck;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Common.Logging;

namespace Dratavo.Connect.Protocols.Stacks.Rest.Webhook
{
    public class WhrHealthCheck
    {
        internal HttpClient Client;

        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()?.DeclaringType);

        // Share the same serializer options as the rest of the codebase to ensure consistent serialization/deserialization settings
        private static readonly JsonSerializerOptions JsonSerializerOptions = JsonSerializerUtilities.DefaultOptions;

        /// <summary>
        /// Fallback health URL built for the local host on port 5551, queried when the callback URL
        /// answers for a different component.
        /// </summary>
        private static string LocalCallbackUrl = WebhookReceiverHandler.BuildCallbackUrl("https://localhost:5551/");

        public WhrHealthCheck()
        {
            // Passing true makes the client dispose its handler too when Close disposes the
            // client.
            Client = new HttpClient(new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = CertificateHandler.AllowAnyCertificate
            }, true);

            // Requests wait up to five minutes before timing out, and the default Accept header
            // asks for JSON.
            Client.Timeout = TimeSpan.FromMinutes(5.0);
            Client.DefaultRequestHeaders.Accept.Clear();
            Client.DefaultRequestHeaders.Accept.Add(
                new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
        }

        public async Task PerformWHRHealthCheckAsync(RestStateObject paState, string callbackUrl, ConcurrentDictionary<string, HealthCheckState> state)
        {
            var whrId = $"{ComponentType.WebhookReceiver}-{paState.ComponentId}";
            // Fallback entry stored when no health can be fetched: it starts failed with "Not
            // available" and takes the exception text if a request throws.
            var whrHealth = new HealthCheckState { Status = false, ComponentType = ComponentType.WebhookReceiver, ComponentId = RestStateObject.Instance.ComponentId, Name = null, ErrorMessage = "Not available", Address = paState.WhrAddress };

            if (string.IsNullOrWhiteSpace(callbackUrl) || string.IsNullOrWhiteSpace(paState.WhrAddress))
            {
                state[whrId] = whrHealth;
                return;
            }

            // These Uri constructors run outside the try block, so a malformed address throws to
            // the caller instead of being recorded in state.
            Uri callbackUrlUri = new Uri(callbackUrl);
            Uri paStateUri = new Uri(paState.WhrAddress);
            bool hostMatch = callbackUrlUri.Host == paStateUri.Host;
            // A host mismatch is only logged; the callback URL is still queried first.
            if (!hostMatch)
            {
                Log.Warn($"WHR address mismatch in PA. Configured {paState.WhrAddress}, received from WHR {callbackUrl}");
            }

            try
            {
                
                // Get the URL received from the DM through /WebhooksClient but if it does not match what the PA expects we read from the localhost
                HealthCheckState whrHealthState = await GetHealthStateFromWebhookServerAsync(callbackUrl, paState).ConfigureAwait(false);

                // For example, if the callback URL reports component "B" while paState expects
                // "A", the local receiver is queried and its answer is stored even if it differs
                // too; a null deserialization result makes this access throw and records the
                // failure entry.
                if (whrHealthState.ComponentId != paState.ComponentId)
                {
                    whrHealthState = await GetHealthStateFromWebhookServerAsync(LocalCallbackUrl, paState).ConfigureAwait(false);
                }

                state[whrId] = whrHealthState;
                
            }
            catch (Exception ex)
            {
                whrHealth.ErrorMessage = ex.Message;
                state[whrId] = whrHealth;
            }
        }

        private async Task<HealthCheckState> GetHealthStateFromWebhookServerAsync(string callbackUrl, RestStateObject paState)
        {
            // GetStreamAsync throws on a non-success status, and the stream is disposed
            // asynchronously once deserialization finishes.
            await using var response = await Client.GetStreamAsync(callbackUrl);
            return await JsonSerializer.DeserializeAsync<HealthCheckState>(response, JsonSerializerOptions).ConfigureAwait(false);
        }

        public void Close()
        {
            Client?.Dispose();
        }
    }
}
