/*
 * Wraps the logging service's REST API behind one HttpClient whose base address is fixed at
 * construction. Each call resolves a relative path against that address and sends the request. It
 * then either enforces a success status before reading JSON or text, or returns the raw response
 * or a success flag. Server certificates are judged by a handler owned by this instance, whose
 * trusted root SetRootCertificate replaces. Log level changes go through LogLevelUpdater locally
 * and through the level endpoint remotely.
 */
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.WebUtilities;
using Serilog;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Archival;
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.Common.Databases;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.Common.HealthCheck;
using Dratavo.IoT.Common.Json;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.ManagementServer.DataStructures.Settings;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.IoT.LoggingService.Client.Network
{
    public class HttpLoggingServiceApiClient : ILoggingServiceApiClient
    {
        /// <summary>
        /// GetCurrentMethod runs inside the static initializer here, so DeclaringType is this class
        /// and log lines carry it as their source context.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly JsonSerializerOptions JsonSerializerOptions = JsonSerializerUtilities.DefaultOptions;

        /// <summary>
        /// These paths have no leading slash and are resolved with new Uri(BaseAddress, path) under
        /// RFC 3986 rules. A base address ending in a slash keeps its last segment, while one
        /// without the slash has that segment replaced.
        /// </summary>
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

        private const string BaseLogsPath = "api/logs";
        private const string BaseArchivePath = "api/archive";
        private const string BaseCertificatePath = "api/certificate";
        private readonly HttpClient httpClient;
        /// <summary>
        /// Created per instance, so SetRootCertificate affects this client's own handler.
        /// </summary>
        private readonly CertificateHandler certificateHandler;

        public HttpLoggingServiceApiClient(string baseUrl)
        {
            certificateHandler = new CertificateHandler("LSCertificateHandler");
            // Proxy and cookies are off, client certificates are not picked automatically, and
            // each server certificate, along with any chain errors, is passed to
            // certificateHandler.VerifyCertificate to accept or reject.
            var httpClientHandler = new HttpClientHandler()
            {
                UseProxy= false,
                UseCookies= false,
                ClientCertificateOptions = ClientCertificateOption.Manual,
                ServerCertificateCustomValidationCallback = certificateHandler.VerifyCertificate
            };

            // 3000 seconds is 50 minutes, and it applies to every request on this client unless a
            // cancellation token ends the request sooner.
            httpClient = new HttpClient(httpClientHandler)
            {
                BaseAddress = new Uri(baseUrl),
                Timeout = TimeSpan.FromSeconds(3000)
            };
            // Address keeps the string exactly as passed, while BaseAddress holds the parsed Uri
            // used to build requests.
            Address = baseUrl;

            Log.Debug("HttpLoggingServiceApiClient created with base url {BaseUrl}", baseUrl);
        }

        public string Address { get; }

        public async Task<string> GetSystemLogLevelAsync()
        {
            var requestUri = new Uri(httpClient.BaseAddress, LevelPath);
            var response = await httpClient.GetAsync(requestUri).ConfigureAwait(false);

            // A non-success status throws HttpRequestException here, so an error body is never
            // returned as the level text.
            response.EnsureSuccessStatusCode();

            return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        }

        public async Task<DBTableStats> GetLogsSizeAsync()
        {
            var requestUri = new Uri(httpClient.BaseAddress, SizePath);
            var response = await httpClient.GetAsync(requestUri).ConfigureAwait(false);

            response.EnsureSuccessStatusCode();

            // Deserialized with the shared default options, the same ones used for every JSON body
            // in this class.
            return await response.Content.ReadFromJsonAsync<DBTableStats>(JsonSerializerOptions).ConfigureAwait(false);
        }

        public async Task ReloadSyslogConfig()
        {
            var requestUri = new Uri(httpClient.BaseAddress, SyslogConfigReloadPath);
            var response = await httpClient.GetAsync(requestUri).ConfigureAwait(false);

            response.EnsureSuccessStatusCode();
        }

        public async Task<SyslogConnectionStatus> TestSyslogConnectionAsync(SyslogConfig config)
        {
            var requestUri = new Uri(httpClient.BaseAddress, SyslogTestPath);
            var response = await httpClient.PostAsJsonAsync(requestUri, config, JsonSerializerOptions).ConfigureAwait(false);

            // The body is parsed as a status object without checking the status code first.
            return await response.Content.ReadFromJsonAsync<SyslogConnectionStatus>(JsonSerializerOptions).ConfigureAwait(false);
        }

        public async Task<TruncationStatusCode> TruncateAsync(double maxSizeInGb, int timeValue)
        {
            var requestUri = new Uri(httpClient.BaseAddress, TruncatePath);
            var parameters = new Dictionary<string, string?>
            {
                { "maxSizeInGb", maxSizeInGb.ToString(System.Globalization.CultureInfo.InvariantCulture) },
                { "timeValue", timeValue.ToString() }
            };
            // QueryHelpers escapes both values and appends them after a "?" on the resolved URI.
            var httpRequestMessageWithQueryString = QueryHelpers.AddQueryString(requestUri.ToString(), parameters);

            var response = await httpClient.PostAsync(httpRequestMessageWithQueryString, null).ConfigureAwait(false);

            // The result is read from the body whatever the status code is.
            return await response.Content.ReadFromJsonAsync<TruncationStatusCode>(JsonSerializerOptions).ConfigureAwait(false);
        }

        public async Task<List<string>> ReIndexAsync()
        {
            var requestUri = new Uri(httpClient.BaseAddress, ReindexPath);
            var response = await httpClient.PostAsync(requestUri, null).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();

            return await response.Content.ReadFromJsonAsync<List<string>>(JsonSerializerOptions).ConfigureAwait(false);
        }

        public async Task<HttpResponseMessage> DownloadLogsZipAsync(DateTimeOffset? start, DateTimeOffset? end, string[] levels, string? componentId, string[]? deviceIds, string? searchText)
        {
            // This query is built by plain concatenation, so the path only forms correctly when
            // BaseAddress ends with a slash. Start and end always appear, formatted by
            // ToQueryString, and a null componentId or searchText is sent as an empty value.
            var requestUri = $"{httpClient.BaseAddress}{DownloadPath}" +
                             $"?start={start.ToQueryString()}&end={end.ToQueryString()}" +
                             $"&componentId={Uri.EscapeDataString(componentId ?? string.Empty)}&searchText={Uri.EscapeDataString(searchText ?? string.Empty)}";
            if (deviceIds?.Length > 0)
            {
                // Device ids go out as one comma-separated value, so ["a","b"] appends
                // &deviceIds=a,b.
                var stringDeviceIds = string.Join(",", deviceIds);
                requestUri += $"&deviceIds={stringDeviceIds}";
            }
            if (levels != null)
            {
                // Each level becomes its own repeated key, so ["Error","Warning"] appends
                // &levels=Error&levels=Warning.
                requestUri += levels.Aggregate(string.Empty, (current, level) => current + $"&levels={level}");
            }
            // The response is returned without a status check, and the caller owns and disposes
            // it.
            return await httpClient.GetAsync(requestUri).ConfigureAwait(false);
        }

        public void SetSystemLogLevel(string logLevel)
        {
            try
            {
                // The local level changes first. If the server call then fails, the local change
                // stays in place and the exception is logged and rethrown.
                LogLevelUpdater.UpdateLocalLogLevelsIfDifferent(logLevel);
                SendSystemLogLevelToLoggingService(logLevel);
            }
            catch (Exception e)
            {
                Log.Error(e, "Fail to set new log level");
                throw;
            }
        }

        public async Task<HttpResponseMessage> GetLogEntriesAsync(
            DateTimeOffset? start = null,
            DateTimeOffset? end = null,
            string[] levels = null,
            string componentId = null,
            string[] deviceIds = null,
            string searchText = null,
            int skip = 0,
            int take = 20,
            LogQuerySorting sortField = LogQuerySorting.TimestampUTC,
            bool sortAsc = true)
        {
            // Skip and take always have values on this path, so both are always sent; with the
            // defaults the query carries skip=0 and take=20.
            var requestUri = BuildQueryRequestUri(BaseLogsPath, start, end, levels, componentId, deviceIds, searchText, skip, take, sortField, sortAsc);
            Log.Debug("making request to Logging Service: {RequestUri}", requestUri);
            
            var response = await httpClient.GetAsync(requestUri).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            // The response is left open so the caller can read the content, and the caller must
            // dispose it.
            return response;
        }

        public async Task<HttpResponseMessage> GetComponentEntriesAsync()
        {
            var requestUri = new Uri(httpClient.BaseAddress, GetComponentViewsPath);
            Log.Debug("making request to Logging Service: {RequestUri}", requestUri);

            var response = await httpClient.GetAsync(requestUri);
            response.EnsureSuccessStatusCode();
            return response;
        }

        public async Task<string> UploadLogFileAsync(Stream fileStream)
        {
            // The boundary embeds the current UTC time in round-trip format, so it changes from
            // one upload to the next.
            var boundary = $"Upload----{DateTimeOffset.UtcNow:O}";
            using var content = new MultipartFormDataContent(boundary);
            // Reading Length requires a seekable stream. Disposing the multipart content at the
            // end of the method also disposes this part and its stream.
            var fileContent = new StreamContent(fileStream)
            {
                Headers = {
                          ContentLength = fileStream.Length,
                          ContentType = new MediaTypeHeaderValue("application/octet-stream")
                          }
            };
            content.Add(fileContent);

            var requestUri = new Uri(httpClient.BaseAddress, UploadPath);

            try
            {
                var response = await httpClient.PostAsync(requestUri, content).ConfigureAwait(false);
                response.EnsureSuccessStatusCode();
                // The body text is returned as is, and the uploader treats it as the server's
                // current system log level.
                return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Log.Error(e,"Response never received");
                throw;
            }
        }

        public async Task<LogDatabaseTruncationConfig> GetDatabaseTruncationConfigAsync()
        {
            try
            {
                var requestUri = new Uri(httpClient.BaseAddress, DatabaseTruncationPath);
                var response = await httpClient.GetAsync(requestUri).ConfigureAwait(false);

                response.EnsureSuccessStatusCode();

                return await response.Content.ReadFromJsonAsync<LogDatabaseTruncationConfig>(JsonSerializerOptions).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // The failure is logged with context and rethrown, so callers still see the
                // original exception.
                Log.Error(e, "Fail to get logs database truncation config");
                throw;
            }
        }

        public async Task SetDatabaseTruncationConfigAsync(LogDatabaseTruncationConfig config)
        {
            try
            {
                var requestUri = new Uri(httpClient.BaseAddress, DatabaseTruncationPath);
                var response = await httpClient.PutAsJsonAsync(requestUri, config, JsonSerializerOptions).ConfigureAwait(false);

                response.EnsureSuccessStatusCode();
            }
            catch (Exception e)
            {
                Log.Error(e, "Fail to set logs database truncation config");
                throw;
            }
        }

         /// <summary>
         /// The JSON string is sent unchanged with an application/json content type to the archive
         /// path. The body is parsed as a list of status codes without a status check.
         /// </summary>
         public async Task<List<ArchivalStatusCode>> TryArchiveSqlDataToCsvAsync(string jsonContent)
        {
            var content = new StringContent(jsonContent);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            var requestUri = new Uri(httpClient.BaseAddress,BaseArchivePath);

            var response = await httpClient.PostAsync(requestUri, content).ConfigureAwait(false);
            return await response.Content.ReadFromJsonAsync<List<ArchivalStatusCode>>(JsonSerializerOptions).ConfigureAwait(false);
        }

        private static async Task SetLogLevelFromResponse(HttpResponseMessage response)
        {
            var serverLogLevel = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (!string.IsNullOrEmpty(serverLogLevel))
            {
                LogLevelUpdater.UpdateLocalLogLevelsIfDifferent(serverLogLevel);
            }
        }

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
            LogQuerySorting sortField = LogQuerySorting.TimestampUTC,
            bool sortAsc = true)
        {
            // Only supplied values become parameters. Null filters are dropped, sortField is sent
            // only when it is not TimestampUTC, and sortAsc is sent only when it is false, so a
            // default query carries just skip and take.
            var parameters = new Dictionary<string, string>();
            if (start != null)
            {
                parameters.Add("start", start.ToQueryString());
            }

            if (end != null)
            {
                parameters.Add("end", end.ToQueryString());
            }

            if (componentId != null)
            {
                parameters.Add("componentId", componentId);
            }

            if (searchText != null)
            {
                parameters.Add("searchText", searchText);
            }

            if (skip != null)
            {
                parameters.Add("skip", skip.ToString());
            }

            if (take != null)
            {
                parameters.Add("take", take.ToString());
            }

            if (sortField != LogQuerySorting.TimestampUTC)
            {
                parameters.Add("sortField", sortField.ToString());
            }

            if (!sortAsc)
            {
                parameters.Add("sortAsc", "false");
            }

            if (deviceIds != null && deviceIds.Any())
            {
                var stringDeviceIds = string.Join(",", deviceIds);
                parameters.Add("deviceIds", stringDeviceIds);
            }

            // QueryBuilder URL-encodes keys and values, keeps them in insertion order, and its
            // ToString starts with "?" when any pair exists.
            var queries = new QueryBuilder(parameters);

            if (levels != null && levels.Any())
            {
                // Adding a sequence appends one levels pair per entry rather than a joined value.
                queries.Add("levels", levels);
            }

            // The inner Uri resolves the path, and resolving the "?..." string against it keeps
            // that path and sets only the query. For example, skip 0 and take 20 yield
            // api/logs?skip=0&take=20.
            return new Uri(new Uri(httpClient.BaseAddress, path), queries.ToString());
        }

        private void SendSystemLogLevelToLoggingService(string logLevel)
        {
            var urlWithQueryString = QueryHelpers.AddQueryString(
                new Uri(httpClient.BaseAddress, LevelPath).ToString(),
                "level",
                logLevel);

            // Result blocks the calling thread until the PUT completes. A failed send surfaces as
            // AggregateException, while a bad status throws HttpRequestException.
            httpClient.PutAsync(urlWithQueryString, null).Result.EnsureSuccessStatusCode();
        }

        #region Certificate Related
        /// <summary>
        /// This methods used to call the certificate api from logging service to deploy certificate.
        /// </summary>
        /// <param name="certificate">certificate object</param>
        /// <param name="cancellationToken">Token used for operation cancellation</param>
        public async Task<bool> DeployCertificatesAsync(CertificateBase64Dto certificate, CancellationToken cancellationToken)
        {
            var requestUri = new Uri(httpClient.BaseAddress, CertificateDeployPath);
            var httpResponseMessage = await httpClient.PostAsJsonAsync(requestUri, certificate, cancellationToken).ConfigureAwait(false);
            // A non-success status gives false instead of throwing, but transport failures and
            // cancellation still throw.
            return httpResponseMessage.IsSuccessStatusCode;
        }

        /// <summary>
        /// This method used to call the certificate api from logging service to switch or activate certificates.
        /// </summary>
        /// <param name="serverHttpCertificateThumbprint">Thumbprint of the server certificate to activate.</param>
        /// <param name="cancellationToken">Token used for operation cancellation</param>
        public async Task<bool> ActivateCertificateAsync(string serverHttpCertificateThumbprint, CancellationToken cancellationToken)
        {
            // The thumbprint is appended as the final path segment.
            var requestUri = new Uri(httpClient.BaseAddress, $"{CertificateActivatePath}/{serverHttpCertificateThumbprint}");
            var httpResponseMessage = await httpClient.PostAsync(requestUri, null, cancellationToken).ConfigureAwait(false);
            return httpResponseMessage.IsSuccessStatusCode;
        }

        /// <summary>
        /// Gets Logging Service Health Check state.
        /// </summary>
        /// <param name="cancellation">Cancellation Token to support operation cancellation</param>
        /// <returns>Logging Service Health Check state, Error Message if any.</returns>
        public async Task<(HealthCheckState state, string error)> GetHealthCheckStateAsync(CancellationToken cancellation)
        {
            var requestUri = new Uri(httpClient.BaseAddress, HealthCheckPath);
            var response = await httpClient.GetAsync(requestUri, cancellation).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                // On failure the state is null and the error is the reason phrase; on success the
                // error is null.
                return (null, response.ReasonPhrase);
            }

            var health = await response.Content.ReadFromJsonAsync<HealthCheckState>(JsonSerializerOptions, cancellation).ConfigureAwait(false);

            return (health, null);
        }
        #endregion

        public void SetRootCertificate(X509Certificate2 rootCertificate)
        {
            Log.Debug("Setting certificate for HttpLoggingServiceApiClient");
            // The CA list is cleared before the new root is added, so repeated calls leave only
            // the latest root rather than accumulating them.
            certificateHandler.ClearCACertificates();
            certificateHandler.AddCACertificate(rootCertificate);
        }
    }
}
