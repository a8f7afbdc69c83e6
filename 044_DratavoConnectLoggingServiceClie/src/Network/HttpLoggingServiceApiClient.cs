/*
 * Wraps one HttpClient per instance for calls to the logging service's REST endpoints. These cover
 * the system log level, log size, syslog test and reload, truncation, reindexing, querying,
 * downloading and uploading logs, archiving, certificates and health checks. Every request URL is
 * built from the base address given to the constructor. Many methods throw through
 * EnsureSuccessStatusCode, while the certificate methods return a bool and the health check
 * returns a reason phrase. Server certificates are checked by one static handler shared by all
 * instances, and SetRootCertificate replaces its CA set.
 */
using Serilog;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Databases;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.HealthCheck;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Connect.Common.Archival;
using Microsoft.AspNetCore.WebUtilities;

namespace Dratavo.Connect.LoggingService.Client.Network
{
    public class HttpLoggingServiceApiClient : ILoggingServiceApiClient
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Static, so CA certificates set through SetRootCertificate apply to the validation
        /// callback of every instance.
        /// </summary>
        private static readonly Common.Certificate.CertificateHandler certificateHandler;
        private static readonly JsonSerializerOptions JsonSerializerOptions = JsonSerializerUtilities.DefaultOptions;
        private static readonly string LevelPath = "api/logs/level";
        private static readonly string SizePath = "api/logs/size";
        private static readonly string SyslogConfigReloadPath = "api/logs/syslog-config/reload";
        private static readonly string SyslogTestPath = "api/logs/syslog/test";
        private static readonly string TruncatePath = "api/logs/truncate";
        private static readonly string ReindexPath = "api/logs/reindex";
        private static readonly string DownloadPath = "api/logs/download";
        private static readonly string GetComponentViewsPath = "api/logs/get-component-views";
        private static readonly string UploadPath = "api/logs/upload";
        private static readonly string DatabaseTruncationPath = "api/logs/database-truncation";
        private static readonly string CertificateDeployPath = "api/certificate/deploy";
        private static readonly string CertificateActivatePath = "api/certificate/activate";
        private static readonly string HealthCheckPath = "api/health-check";

        private readonly HttpClient httpClient;
        private const string BaseLogsPath = "api/logs";
        private const string BaseArchivePath = "api/archive";
        private const string BaseCertificatePath = "api/certificate";

        /// <summary>
        /// Creates the handler before any instance exists, because each constructor wires the
        /// handler's VerifyCertificate into its HttpClientHandler.
        /// </summary>
        static HttpLoggingServiceApiClient()
        {
            certificateHandler = new Common.Certificate.CertificateHandler("LSCertificateHandler");
        }

        public HttpLoggingServiceApiClient(string baseUrl)
        {
            // Proxy and cookies are off and client certificates are not picked automatically. The
            // server certificate decision is made by the shared handler's callback.
            this.httpClient = new HttpClient(new HttpClientHandler
            {
                UseProxy = false,
                UseCookies = false,
                ClientCertificateOptions = ClientCertificateOption.Manual,
                ServerCertificateCustomValidationCallback = certificateHandler.VerifyCertificate
            })
            {
                // Relative paths resolve by URI rules, so a base path without a trailing slash
                // loses its last segment. The timeout of 3000 seconds is fifty minutes.
                BaseAddress = new Uri(baseUrl),
                Timeout = TimeSpan.FromSeconds(3000)
            };
            Address = baseUrl;
            Log.Debug("HttpLoggingServiceApiClient created with base url {BaseUrl}", baseUrl);
        }

        public string Address { get; }

        /// <summary>
        /// Returns the body as plain text, not parsed as JSON.
        /// </summary>
        public async Task<string> GetSystemLogLevelAsync()
        {
            var uri = new Uri(httpClient.BaseAddress, LevelPath);
            var response = await httpClient.GetAsync(uri).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();

            return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        }

        public async Task<DBTableStats> GetLogsSizeAsync()
        {
            var uri = new Uri(httpClient.BaseAddress, SizePath);
            var response = await httpClient.GetAsync(uri).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();

            return await response.Content.ReadFromJsonAsync<DBTableStats>(JsonSerializerOptions).ConfigureAwait(false);
        }

        /// <summary>
        /// Uses GET and ignores the response body; only the status is checked.
        /// </summary>
        public async Task ReloadSyslogConfig()
        {
            var uri = new Uri(httpClient.BaseAddress, SyslogConfigReloadPath);
            var reloadResponse = await httpClient.GetAsync(uri).ConfigureAwait(false);
            reloadResponse.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// The status code is not checked here; the body is parsed as a SyslogConnectionStatus
        /// whatever the status.
        /// </summary>
        public async Task<SyslogConnectionStatus> TestSyslogConnectionAsync(SyslogConfig config)
        {
            var uri = new Uri(httpClient.BaseAddress, SyslogTestPath);
            var response = await httpClient.PostAsJsonAsync(uri, config, JsonSerializerOptions).ConfigureAwait(false);
            return await response.Content
                                      .ReadFromJsonAsync<SyslogConnectionStatus>(JsonSerializerOptions)
                                      .ConfigureAwait(false);
        }

        /// <summary>
        /// Both values go as query parameters on a POST with no body; for example 1.5 and 30 give
        /// ?maxSizeInGb=1.5&amp;timeValue=30. The status is not checked before the body is parsed.
        /// </summary>
        public async Task<TruncationStatusCode> TruncateAsync(double maxSizeInGb, int timeValue)
            {
                var uri = new Uri(httpClient.BaseAddress, TruncatePath);
            // maxSizeInGb is formatted with the invariant culture, so 1.5 is always sent as "1.5".
            var payload = new Dictionary<string, string>
            {
                { "maxSizeInGb" , maxSizeInGb.ToString(CultureInfo.InvariantCulture) },
                { "timeValue", timeValue.ToString() },
            };

            // AddQueryString escapes each key and value before appending them.
            var url = QueryHelpers.AddQueryString(uri.ToString(), payload);
            var response = await httpClient.PostAsync(url, null).ConfigureAwait(false);
            
            return await response.Content.ReadFromJsonAsync<TruncationStatusCode>(JsonSerializerOptions)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// A POST with no body; on success the body is parsed as a list of strings.
        /// </summary>
        public async Task<List<string>> ReIndexAsync()
        {
            var uri = new Uri(httpClient.BaseAddress, ReindexPath);
            var response = await httpClient.PostAsync(uri, null).ConfigureAwait(false);
            
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<List<string>>(JsonSerializerOptions).ConfigureAwait(false);
        }

        /// <summary>
        /// Builds the query by hand, and start, end, componentId and searchText are always present,
        /// even when empty. searchText is escaped and becomes empty when null. The response is
        /// returned without a status check, so the caller inspects and disposes it.
        /// </summary>
        public async Task<HttpResponseMessage> DownloadLogsZipAsync(DateTimeOffset? start, DateTimeOffset? end, string[] levels, string componentId, string[] deviceIds, string searchText)
        {
            var uri = $"{httpClient.BaseAddress}{DownloadPath}?" +
                        $"start={start.ToQueryString()}&" +
                        $"end={end.ToQueryString()}&" +
                        $"componentId={componentId}&" +
                        $"searchText={Uri.EscapeDataString(searchText ?? string.Empty)}";

            if (deviceIds != null && deviceIds.Length > 0)
            {
                // Device ids share one comma-separated parameter, so [a, b] gives &deviceIds=a,b;
                // a null or empty array adds nothing.
                var deviceIdsString = string.Join(",", deviceIds);
                uri += "&deviceIds=" + deviceIdsString;
            }

            if (levels != null)
            {
                // Each level becomes its own repeated parameter, so [Error, Warning] appends
                // &levels=Error&levels=Warning.
                uri += levels.Aggregate(string.Empty, (current, level) => current + "&levels=" + level);
            }

            return await httpClient.GetAsync(uri).ConfigureAwait(false);
        }

        /// <summary>
        /// Applies the level locally first and then sends it to the service synchronously. A
        /// failure in either step is logged and rethrown. If the send fails, the local level has
        /// already changed.
        /// </summary>
        public void SetSystemLogLevel(string logLevel)
        {
            try
            {
                LogLevelUpdater.UpdateLocalLogLevelsIfDifferent(logLevel);
                SendSystemLogLevelToLoggingService(logLevel);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Fail to set new log level");
                throw;
            }
        }

        /// <summary>
        /// skip and take have int defaults, so they reach BuildQueryRequestUri as non-null and
        /// always appear in the query, for example skip=0&amp;take=20.
        /// </summary>
        public async Task<HttpResponseMessage> GetLogEntriesAsync(
            DateTimeOffset? start = null,
            DateTimeOffset? end = null,
            string[] levels = null,
            string componentId = null,
            string[] deviceIds = null,
            string searchText = null,
            int skip = default,
            int take = 20,
            LogQuerySorting sortField = default,
            bool sortAsc = true)
        {
            var uri = BuildQueryRequestUri(BaseLogsPath, start, end, levels, componentId, deviceIds, searchText, skip, take, sortField, sortAsc);
            Log.Debug("making request to Logging Service: {RequestUri}", uri);
            var response = await httpClient.GetAsync(uri).ConfigureAwait(false);
            // Only a success response is returned, and the caller reads and disposes it.
            response.EnsureSuccessStatusCode();
            return response;
        }

        /// <summary>
        /// Unlike the other calls, this await has no ConfigureAwait(false), so it resumes on the
        /// caller's context.
        /// </summary>
        public async Task<HttpResponseMessage> GetComponentEntriesAsync()
        {
            var uri = new Uri(httpClient.BaseAddress, GetComponentViewsPath);
            Log.Debug("making request to Logging Service: {RequestUri}", uri);
            var response = await httpClient.GetAsync(uri);
            response.EnsureSuccessStatusCode();
            return response;
        }

        /// <summary>
        /// The multipart boundary is built from the current UTC time in round-trip format.
        /// ContentLength is read from fileStream.Length, so the stream must report its length.
        /// OldestFirstLogFilesUploader treats a non-empty returned body as the new system log
        /// level.
        /// </summary>
        public async Task<string> UploadLogFileAsync(Stream fileStream)
        {
            var boundary = $"Upload----{DateTimeOffset.UtcNow:O}";
            using var multipartFormDataContent = new MultipartFormDataContent(boundary);
            var fileContent = new StreamContent(fileStream);
            fileContent.Headers.ContentLength = fileStream.Length;
            fileContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            multipartFormDataContent.Add(fileContent);
            var uri = new Uri(httpClient.BaseAddress, UploadPath);

            try
            {
                var response = await httpClient.PostAsync(uri, multipartFormDataContent).ConfigureAwait(false);
                response.EnsureSuccessStatusCode();

                return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Logs and rethrows, so the uploader's retry loop still sees the failure.
                Log.Error(ex, "Response never received");
                throw;
            }
        }

        /// <summary>
        /// Any failure, including an error status, is logged and rethrown.
        /// </summary>
        public async Task<LogDatabaseTruncationConfig> GetDatabaseTruncationConfigAsync()
        {
            try
            {
                var uri = new Uri(httpClient.BaseAddress, DatabaseTruncationPath);
                var response = await httpClient.GetAsync(uri).ConfigureAwait(false);
                response.EnsureSuccessStatusCode();

                return await response.Content
                                         .ReadFromJsonAsync<LogDatabaseTruncationConfig>(JsonSerializerOptions)
                                         .ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Fail to get logs database truncation config");
                throw;
            }            
        }

        /// <summary>
        /// Sends the config as JSON with PUT to the same path the getter reads; failures are logged
        /// and rethrown.
        /// </summary>
        public async Task SetDatabaseTruncationConfigAsync(LogDatabaseTruncationConfig config)
        {
            try
            {
                var uri = new Uri(httpClient.BaseAddress, DatabaseTruncationPath);
                var response = await httpClient.PutAsJsonAsync(uri, config, JsonSerializerOptions).ConfigureAwait(false);
                response.EnsureSuccessStatusCode();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Fail to set logs database truncation config");
                throw;
            }
        }

        /// <summary>
        /// jsonContent is posted unchanged as application/json. The status is not checked, and the
        /// body is parsed as a list of ArchivalStatusCode.
        /// </summary>
        public async Task<List<ArchivalStatusCode>> TryArchiveSqlDataToCsvAsync(string jsonContent)
        {
            HttpContent content = new StringContent(jsonContent);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            var uri = new Uri(httpClient.BaseAddress, BaseArchivePath);
            var response = await httpClient.PostAsync(uri, content).ConfigureAwait(false);

            return await response.Content.ReadFromJsonAsync<List<ArchivalStatusCode>>(JsonSerializerOptions)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Reads the body as a log level and applies it locally only when it is not empty.
        /// </summary>
        private static async Task SetLogLevelFromResponse(HttpResponseMessage response)
        {
            var logLevel = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            if (!string.IsNullOrEmpty(logLevel))
            {
                LogLevelUpdater.UpdateLocalLogLevelsIfDifferent(logLevel);
            }
        }

        /// <summary>
        /// Adds only arguments that are set; null strings and empty id or level lists are left out.
        /// sortField is added only when not its default value, and sortAsc only when false. For
        /// example, skip 0, take 20 and sortAsc false give ?skip=0&amp;take=20&amp;sortAsc=false.
        /// QueryBuilder escapes every key and value.
        /// </summary>
        private Uri BuildQueryRequestUri(
            string path,
            DateTimeOffset? start,
            DateTimeOffset? end,
            string[] levels,
            string componentId,
            string[] deviceIds,
            string searchText,
            int? skip = null,
            int? take = null,
            LogQuerySorting sortField = default,
            bool sortAsc = true)
        {
            var args = new Dictionary<string, string>();
            if (start.HasValue)
            {
                args.Add("start", start.ToQueryString());
            }

            if (end.HasValue)
            {
                args.Add("end", end.ToQueryString());
            }

            if (componentId != null)
            {
                args.Add("componentId", componentId);
            }

            if (searchText != null)
            {
                args.Add("searchText", searchText);
            }

            if (skip != null)
            {
                args.Add("skip", skip.ToString());
            }

            if (take != null)
            {
                args.Add("take", take.ToString());
            }
            if (sortField != default)
            {
                args.Add("sortField", sortField.ToString());
            }

            if (!sortAsc)
            {
                args.Add("sortAsc", "false");
            }

            if (deviceIds != null && deviceIds.Any())
            {
                var deviceIdsString = string.Join(",", deviceIds);
                args.Add("deviceIds", deviceIdsString);
            }

            var query = new Microsoft.AspNetCore.Http.Extensions.QueryBuilder(args);
            if (levels != null && levels.Any())
            {
                // Levels are added as a repeated key, one levels= pair per entry.
                query.Add("levels", levels);
            }

            // The query string starts with '?', so it resolves against base address plus path,
            // keeping the path and replacing only the query.
            return new Uri(new Uri(httpClient.BaseAddress, path), query.ToString());
        }

        private void SendSystemLogLevelToLoggingService(string logLevel)
        {
            // logging service api endpoint is set on HttpLoggingServiceApiClient construction as httpClient base address
            string systemLogLevelUpdateUri = QueryHelpers.AddQueryString(new Uri(httpClient.BaseAddress, LevelPath).ToString(), "level", logLevel);
            // Blocks on .Result. An error status throws HttpRequestException, and a transport
            // failure surfaces wrapped in AggregateException.
            httpClient.PutAsync(systemLogLevelUpdateUri, null).Result.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Returns whether the status was a success instead of throwing. The body is serialized
        /// without the shared JsonSerializerOptions.
        /// </summary>
        public async Task<bool> DeployCertificatesAsync(CertificateBase64Dto certificate, CancellationToken cancellationToken)
        {
            var uri = new Uri(httpClient.BaseAddress, CertificateDeployPath);
            var response = await httpClient.PostAsJsonAsync(uri, certificate, cancellationToken)
                            .ConfigureAwait(false);
            return response.IsSuccessStatusCode;
        }

        public async Task<bool> ActivateCertificateAsync(string serverHttpCertificateThumbprint, CancellationToken cancellationToken)
        {
            // The thumbprint is appended as the last path segment after CertificateActivatePath.
            Uri uri = new Uri(httpClient.BaseAddress, CertificateActivatePath + "/" + serverHttpCertificateThumbprint);
            var response = await httpClient.PostAsync(uri, null, cancellationToken).ConfigureAwait(false);
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Exactly one tuple item is set: the parsed state with a null reason, or null with the
        /// response's reason phrase.
        /// </summary>
        public async Task<(HealthCheckState, string)> GetHealthCheckStateAsync(CancellationToken cancellation)
        {
            var uri = new Uri(httpClient.BaseAddress, HealthCheckPath);
            var response = await httpClient.GetAsync(uri, cancellation).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                return (null, response.ReasonPhrase);
            }
            var result = await response.Content.ReadFromJsonAsync<HealthCheckState>(JsonSerializerOptions, cancellation)
                .ConfigureAwait(false);
            return (result, null);
        }

        public void SetRootCertificate(X509Certificate2 rootCertificate)
        {
            Log.Debug("Setting certificate for HttpLoggingServiceApiClient");
            // Clearing first leaves the handler's CA list holding just rootCertificate, for every
            // instance.
            certificateHandler.ClearCACertificates();
            certificateHandler.AddCACertificate(rootCertificate);
        }
    }
}
