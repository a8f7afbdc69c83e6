using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Diagnostics;

using Dratavo.IoT.Common.Certificate;

using System.Text.Json;
using System.Text.Json.Serialization;


namespace Dratavo.IoT.XsightIntegration {
    /// <summary>
    /// Every call except SetConfig needs SetConfig to have run first, because the base URI and
    /// credentials are null until then.
    /// </summary>
    public class XsightClientAPI: IXsightClientAPI {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType);
        private HttpClient client;
        /// <summary>
        /// Case-insensitive and ignores unknown members, so extra fields in service responses do
        /// not fail deserialization.
        /// </summary>
        private readonly JsonSerializerOptions lax;

        private string? _username;
        private string? _password;
        private string? _clientId;
        private string? _secret;
        private X509Certificate2? _trustedRoot;
        private string? _baseRestUriForRawQueries;
        private int _groupId;
        private string? _token;

        private CertificateHandler certificateHandler;
        /// <summary>
        /// MinValue makes the first call always fetch a token.
        /// </summary>
        private DateTimeOffset tokenExpiresAt = DateTimeOffset.MinValue;

        // keep a small buffer while we refresh the token, which takes time as well.
        private readonly int REFRESH_TOKEN_EARLY_SECONDS = 30;

        public XsightClientAPI() {

            // Used only for reading responses. The request body in CreateTicket is serialized
            // without these options.
            lax = new JsonSerializerOptions {
                PropertyNameCaseInsensitive = true,
                ReadCommentHandling = JsonCommentHandling.Skip,
                DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
                IgnoreReadOnlyProperties = true,
                IncludeFields = true,
                UnmappedMemberHandling = JsonUnmappedMemberHandling.Skip,
            };

            certificateHandler = new CertificateHandler("XSight cert handler");
            // Server certificates are checked against the CA list held by certificateHandler,
            // which SetConfig fills.
            var handler = new HttpClientHandler {
                ServerCertificateCustomValidationCallback = certificateHandler.VerifyCertificate
            };
            client = new HttpClient(handler);
        }

        public void SetConfig(string username, string password, string clientid, string secret,
            X509Certificate2? trustedRoot, string restApiBase, int defaultGroupId) {
            _username = username;
            _password = password;
            _clientId = clientid;
            _secret = secret;
            _trustedRoot = trustedRoot;

            // Uri(base, relative) replaces the last segment when the base has no trailing slash.
            // For example, ".../v8/kiosk" + "tickets" becomes ".../v8/tickets".
            _baseRestUriForRawQueries = EnsureUrlSlash(restApiBase);
            _groupId = defaultGroupId;

            // Clear first so a root from an earlier configuration is no longer accepted.
            certificateHandler.ClearCACertificates();
            certificateHandler.AddCACertificate(_trustedRoot);

            // Forces a new token on the next call, so changed credentials take effect.
            tokenExpiresAt = DateTimeOffset.MinValue;
        }

        /// <summary>
        /// Fetches a token without caching it or setting the auth header; used to check
        /// credentials.
        /// </summary>
        public async Task TestGetToken() {
            await GetToken();
        }


        /// <summary>
        /// Method to be called by the XSight button Command
        /// </summary>
        /// <remarks>
        /// Method is called to execute a remote command on a device. For this, a new ticket is created, with the
        /// command description. All devices that are selected when this method is invoked, are associated
        /// with the ticket.
        /// </remarks>
        public async Task<string> CreateTicket(string title, string description, string priority, string method,
            Guid reporterPublicId, string status, IEnumerable<string> deviceIds) {

            await GetTokenMaybe();

            var stopwatch = Stopwatch.StartNew();

            // Resolves to "<base>/tickets" because the base always ends with "/".
            Uri uriBuilder = new Uri(new Uri(_baseRestUriForRawQueries!), $"tickets");

            Log.Info($"create ticket with {uriBuilder.AbsoluteUri}");

            using var request = new HttpRequestMessage {
                RequestUri = uriBuilder,
                Method = HttpMethod.Post
            };
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("text/plain"));

            var payload = new CreateTicket() {
                Title = title,
                Description = description,
                Priority = priority,
                Status = status,
                ReportedMethod = method,
                ReporterPublicId = reporterPublicId,
                AssociatedDeviceIds = deviceIds,
                GroupId = _groupId
            };
            var serializedPayload = System.Text.Json.JsonSerializer.Serialize(payload);

            using var content = new StringContent(serializedPayload, Encoding.UTF8, "application/json");
            request.Content = content;

            using var response = await client.SendAsync(request);
            using var responseContent = await response.Content.ReadAsStreamAsync();

            // produce a bit more information in the logs
            if (!response.IsSuccessStatusCode) {
                var error = await response.Content.ReadAsStringAsync();
                Log.Warn($"response: {error}");
            }

            // Throws HttpRequestException for non-2xx responses after the body has been logged.
            response.EnsureSuccessStatusCode();
            var result = await System.Text.Json.JsonSerializer.DeserializeAsync<GetTicket>(responseContent, lax);

            Log.Info($"ticket {result!.GroupId} created in {stopwatch.ElapsedMilliseconds} ms");
            return result.TicketId!;
        }


        /// <summary>
        /// Return all tickets in XSight for a particular device
        /// </summary>
        /// <param name="deviceId">externalId for the device. In our case, the imei</param>
        /// <param name="searchText">Search SQL 'LIKE' on the XSight database field 'Title'</param>
        /// <param name="sortProperty">XSight database fieldname to sort on</param>
        /// <param name="sortAsc">Sorting ascending or not</param>
        /// <param name="skip">Paging: row number to skip at the start</param>
        /// <param name="take">Paging: how many rows to return</param>
        /// <returns>grid of tickets as List</returns>
        public async Task<TicketSearchResult> SearchTicketsByDevice(string deviceId, string searchText,
            string sortProperty, bool sortAsc, int? skip, int? take) {

            await GetTokenMaybe();

            var stopwatch = Stopwatch.StartNew();

            Uri baseUri = new Uri(_baseRestUriForRawQueries!);
            // The device id and search text are URL-escaped before they are added to the query.
            var relativeQuery = "search/devices/d/tickets?deviceId=" + Uri.EscapeDataString(deviceId);

            if (!string.IsNullOrEmpty(searchText)) {
                relativeQuery = relativeQuery + "&filter=Title:" + Uri.EscapeDataString(searchText); ;
            }

            // "order in the format of: [+/-][column_name]
            if (!string.IsNullOrEmpty(sortProperty)) {
                // %2B = '+' as this character cannot be used in URL queries
                if (sortAsc) {
                    relativeQuery = relativeQuery + "&order=%2B" + sortProperty;
                }
                else {
                    relativeQuery = relativeQuery + "&order=-" + sortProperty;
                }
            }

            // Paging is applied only when both skip and take are given. One of them alone is
            // ignored.
            if (skip.HasValue && take.HasValue) {
                relativeQuery = relativeQuery + $"&skip={skip}&take={take}";
            }

            Uri uriBuilder = new Uri(baseUri, relativeQuery);

            Log.Info($"search tickets with {uriBuilder.AbsoluteUri}");

            using var request = new HttpRequestMessage {
                RequestUri = uriBuilder,
                Method = HttpMethod.Get
            };
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("text/plain"));

            using var response = await client.SendAsync(request);
            using var responseContent = await response.Content.ReadAsStreamAsync();

            // produce a bit more information in the logs
            if (!response.IsSuccessStatusCode) {
                var error = await response.Content.ReadAsStringAsync();
                Log.Warn($"response: {error}");
            }

            response.EnsureSuccessStatusCode();
            var result = await System.Text.Json.JsonSerializer.DeserializeAsync<TicketSearchResult>(responseContent, lax);

            Log.Info($"{result!.Total} results in {stopwatch.ElapsedMilliseconds} ms");
            return result;
        }


        /// <summary>
        /// Mark a ticket such as ActionCompleted or ActionFailed
        /// </summary>
        /// <param name="ticketId">ticket to submit the status for</param>
        /// <param name="status">status to submit, such as ActionCompleted or ActionFailed</param>
        public async Task SetTicketStatus(string ticketId, string status) {
            // both actions are required: an ActionCompleted will be invoked by the device app if it manages
            // to execute its command: execute and reply 'action completed'. If the command has failed, the system will
            // reply 'action failed', OR the action cannot be completed within the expiration time and silently expire.
            // The action is no longer valid because the devices has received this action already twice (and ignored it).
            // So eventually XSight or the device app must timeout this action. This call will be initiated by the XSight-side.

            await GetTokenMaybe();

            var stopwatch = Stopwatch.StartNew();

            // The status becomes a path segment, e.g. tickets/123/submit/ActionCompleted.
            Uri uriBuilder = new Uri(new Uri(_baseRestUriForRawQueries!), $"tickets/{ticketId}/submit/{status}");

            Log.Info($"setting status with {uriBuilder.AbsoluteUri}");

            using var request = new HttpRequestMessage {
                RequestUri = uriBuilder,
                Method = HttpMethod.Put
            };
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("text/plain"));

            using var response = await client.SendAsync(request);
            using var responseContent = await response.Content.ReadAsStreamAsync();
            // The success body is expected to be an integer code.
            var responseText = await response.Content.ReadAsStringAsync();

            // produce a bit more information in the logs
            if (!response.IsSuccessStatusCode) {
                Log.Warn($"response: {responseText} in {stopwatch.ElapsedMilliseconds} ms");
            }
            else {
                // -1 is logged as a warning and throws, other integers are logged as info, and a
                // non-numeric body as an error.
                if (Int32.TryParse(responseText, out int responseCode)) {
                    if (responseCode == -1) {
                        Log.Warn($"response: {responseText} in {stopwatch.ElapsedMilliseconds} ms");
                        throw new HttpRequestException("Ticket status transition failed: " + responseText);
                    } else {
                        Log.Info($"response: {responseText} in {stopwatch.ElapsedMilliseconds} ms");
                    }
                } else {
                    Log.Error($"response: {responseText} in {stopwatch.ElapsedMilliseconds} ms");
                }
            }
            // An HTTP failure status throws here; a -1 body has thrown above.
            response.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Appends a slash only when missing, so "x/" stays "x/".
        /// </summary>
        private string? EnsureUrlSlash(string url) {
            if (!url.EndsWith("/")) {
                return $"{url}/";
            }
            else
                return url;
        }
        /// <summary>
        /// Password grant using the configured client and user credentials.
        /// </summary>
        private async Task<Token> GetToken() {

            var stopwatch = Stopwatch.StartNew();

            var contentList = new List<KeyValuePair<string, string>> {
                new KeyValuePair<string, string>("grant_type", "password"),
                new KeyValuePair<string, string>("client_id", _clientId!),
                new KeyValuePair<string, string>("client_secret", _secret!),
                new KeyValuePair<string, string>("username", _username!),
                new KeyValuePair<string, string>("password", _password!)
            };

            Uri uriBuilder = new Uri(new Uri(_baseRestUriForRawQueries!), $"account/connect/token");

            Log.Info($"getting token from {uriBuilder.AbsoluteUri}");

            var response = await client.PostAsync(uriBuilder.AbsoluteUri, new FormUrlEncodedContent(contentList));
            var responseContent = await response.Content.ReadAsStreamAsync();

            // produce a bit more information in the logs
            if (!response.IsSuccessStatusCode) {
                var error = await response.Content.ReadAsStringAsync();
                Log.Warn($"response: {error}");
            }

            response.EnsureSuccessStatusCode();
            var token = await System.Text.Json.JsonSerializer.DeserializeAsync<Token>(responseContent);

            Log.Info($"got token in {stopwatch.ElapsedMilliseconds} ms");

            return token!;
        }

        private async Task GetTokenMaybe() {
            var now = DateTimeOffset.UtcNow;
            if (now < tokenExpiresAt) {
                Log.Debug("using cached token");
                return;
            }

            var token = await GetToken();
            _token = token.AccessToken;

            // Remove first, since Add would append a second Authorization value.
            client.DefaultRequestHeaders.Remove("Authorization");
            client.DefaultRequestHeaders.Add("Authorization", $"Bearer {_token}");
            
            // Renews 30 s before expiry. For example, expires_in 3600 gives reuse for 3570 s. With
            // expires_in of 30 or less, the next call fetches again.
            var halfOfExpiration = token.ExpiresIn - REFRESH_TOKEN_EARLY_SECONDS;
            tokenExpiresAt = DateTimeOffset.UtcNow.AddSeconds(halfOfExpiration);
        }
    }
}
