/*
 * Sends REST requests described by message definitions and turns each HTTP outcome into a result
 * record for the message handler. ExecuteRequestAsync first makes sure credentials exist for the
 * API's authorization type, fetching or refreshing a token through the same HttpClient send path
 * when needed. It then sends the request through either HttpClient or a multipart WebRequest
 * upload and maps the response to a TResult with error, server-error and timeout flags. The
 * HttpClient path builds payload and headers, caching them in the batch input unless told not to,
 * and tries each resolved URL in turn while recording statistics. Init must run before any send
 * because it creates the shared client; a shared semaphore caps in-flight sends and a per-address
 * semaphore serializes token fetches.
 */
using Microsoft.AspNetCore.Http;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Stacks.Base;
using Dratavo.Connect.Protocols.Stacks.Base.Communication;
using Dratavo.Connect.Protocols.Stacks.Base.JsonParser;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Stacks.Base.Statistics;
using Dratavo.Connect.Protocols.Stacks.Rest.Utilities;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace Dratavo.Connect.Protocols.Stacks.Rest
{
    /// <summary>
    /// Listener registration and Start do nothing, so this connection acts only when
    /// ExecuteRequestAsync is called.
    /// </summary>
    public class RestHttpConnection : IConnection, IListenerManager
    {
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Holds one single-slot semaphore per ApiIpAddress, created on the first token request and
        /// kept for the life of the connection. Concurrent callers for the same address therefore
        /// wait in turn instead of each starting its own token request.
        /// </summary>
        private ConcurrentDictionary<string, SemaphoreSlim> TokenSemaphoresByProtocolInstance { get; } = new ConcurrentDictionary<string, SemaphoreSlim>();

        /// <summary>
        /// Stays null until Init runs. If a send happens before Init, dereferencing it throws
        /// inside SendClientRequestAsync, which catches it and returns a 500 response.
        /// </summary>
        internal HttpClient Client { get; set; } = null;

        /// <summary>
        /// Number of seconds before token expiry at which a cached token counts as stale. With 60,
        /// a token expiring in 45 s is refreshed; one expiring in 300 s is reused.
        /// </summary>
        internal int RefreshTokenWindow { get; set; } = 0;

        /// <summary>
        /// Caps concurrent sends across both request paths at 5000. Every WaitAsync is paired with
        /// a Release in a finally block, so a send that throws does not keep its slot.
        /// </summary>
        private SemaphoreSlim requestSemaphore = new SemaphoreSlim(5000);

        public RestHttpConnection()
        {
        }

        public void AddListener(IMessageHandler listener, string eventName = null, Func<IListenerManager, EventArgs, Task> callback = null, int listenerPriorityForEvent = 0)
        {
        }

        public void RemoveListener(IMessageHandler listener, string eventName = null)
        {
        }

        public void Init()
        {
            // The handler uses this callback to validate the server certificate on every HTTPS
            // connection the client opens.
            var sslOptions = new System.Net.Security.SslClientAuthenticationOptions
            {
                RemoteCertificateValidationCallback = CertificateHandler.AllowAnyCertificate
            };

            // Pooled connections are replaced after five minutes, so the long-lived client opens
            // fresh connections and resolves host names again.
            var handler = new SocketsHttpHandler
            {
                SslOptions = sslOptions,
                PooledConnectionLifetime = TimeSpan.FromMinutes(5)
            };

            // The per-server connection limit is set only when a value is configured; otherwise
            // the SocketsHttpHandler default applies.
            if (RestStateObject.Instance.NumberOfConcurrentConnections != null)
            {
                handler.MaxConnectionsPerServer = RestStateObject.Instance.NumberOfConcurrentConnections.Value;
            }

            // Copied once here, so a later change to the shared state affects token refresh only
            // after Init runs again.
            RefreshTokenWindow = RestStateObject.Instance.RefreshTokenWindow;

            // With disposeHandler true, Close also disposes the handler and its pooled
            // connections. Timeout is a client-wide ceiling; each send also gets its own
            // cancellation deadline, and whichever expires first cancels the request.
            Client = new HttpClient(handler, disposeHandler: true)
            {
                Timeout = TimeSpan.FromSeconds(RestStateObject.Instance.HttpClientTimeoutSeconds)
            };

            // Default headers go on every request sent through this client, including token
            // requests. ConnectionClose=false keeps connections open for reuse.
            Client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            Client.DefaultRequestHeaders.ConnectionClose = false;
        }

        public void Start()
        {
        }

        public void Close()
        {
            // The null check lets Close run safely before Init. The client is not recreated here,
            // so Init must run again before any further send.
            Client?.Dispose();
        }

        /// <summary>
        /// Returns null when credentials cannot be set up, or when no response object was produced,
        /// for example when RequestType is neither HttpClient nor WebRequest. Otherwise it returns
        /// a TResult whose Result text depends on the content type and on the response status
        /// settings.
        /// </summary>
        public async Task<RestMessageHandler.TResult> ExecuteRequestAsync(RestAPI apidefs, RestSettings settings, ReqRespDefinition msgDefs,
            List<BaseParserObject> objList, Stream existingPayloadStream = null)
        {
            HttpResponseMessage response = null;

            // Only these three processing flags need credentials first; other flags, such as the
            // search for new devices, are sent without a credential check.
            if (msgDefs.RequestProcessing == RequestProcessingFlag.Regular ||
                msgDefs.RequestProcessing == RequestProcessingFlag.ResetDevice ||
                msgDefs.RequestProcessing == RequestProcessingFlag.Reboot)
            {
                if (!await CheckDeviceCredentialsAsync(apidefs, settings))
                {
                    Log.Error($"Can't apply credentials for msg {msgDefs.Name}");
                    return null;
                }
            }

            var isSearchNewDevicesMsg = msgDefs.RequestProcessing == RequestProcessingFlag.SearchNewDevices;

            if (isSearchNewDevicesMsg)
            {
                Log.Debug($"Search for new devices on protocol instance {settings.ApiIpAddress} started");
            }

            try
            {
                // The two checks are independent. If neither request type matches, response stays
                // null and the method returns null below.
                if (msgDefs.RequestType == RequestType.HttpClient)
                {
                    response = await SendHttpClientRequestAsync(msgDefs, apidefs.AuthorizationType, settings, objList, existingPayloadStream);
                }

                if (msgDefs.RequestType == RequestType.WebRequest)
                {
                    response = await SendWebRequestRequestAsync(msgDefs, objList);
                }

                string result = null;

                if (isSearchNewDevicesMsg)
                {
                    Log.Debug($"Processing result from search for new devices on protocol instance {settings.ApiIpAddress}...");
                }

                if (response == null)
                {
                    Log.Debug("Request failed. No response");
                    return null;
                }

                if (response.IsSuccessStatusCode)
                {
                    var mediaType = response.Content?.Headers?.ContentType?.MediaType;

                    // Contains does a substring match, so both "image/png" and
                    // "application/octet-stream" are read as bytes and returned as base64 text
                    // instead of a string.
                    if (!string.IsNullOrEmpty(mediaType) &&
                        (mediaType.Contains("image") || mediaType.Contains("octet-stream")))
                    {
                        result = Convert.ToBase64String(await response.Content.ReadAsByteArrayAsync());
                    }
                    else if (msgDefs.Response.ResponseStatusType == ResponseStatusType.Description && string.IsNullOrEmpty(msgDefs.Response.ParserInput?.Success))
                    {
                        result = response.ReasonPhrase;
                    }
                    else
                    {
                        result = await response.Content.ReadAsStringAsync();
                        Log.Debug($"API Response: {result.TruncateTo(2000)}");
                    }

                    if (isSearchNewDevicesMsg)
                    {
                        Log.Debug($"Search for new devices on protocol instance {settings.ApiIpAddress} successful");
                    }

                    return new RestMessageHandler.TResult
                    {
                        Result = result,
                        IsError = false,
                        IsServerError = false
                    };
                }

                // The body is read in its own try block, so a failed read is only logged. Result
                // then stays null and later gets the "no API response body" text.
                try
                {
                    if (msgDefs.Response.ResponseStatusType == ResponseStatusType.Description)
                    {
                        result = response.ReasonPhrase;
                        // skip reading the content
                    }
                    else
                    {
                        // this is not an error per se so we don't want to throw an exception but
                        // rather try to read the content as it might contain some valuable information
                        result = await response.Content.ReadAsStringAsync();
                        Log.Debug($"API Response: {result.TruncateTo(2000)}");
                    }
                }
                catch (Exception ex)
                {
                    Log.Error($"Ignored exception {ex.Message}");
                }

                // A 401 clears the cached token. The next Token-type credential check then finds
                // it empty and requests a new one through GetApiTokenAsync. The returned text is
                // always "Unauthorized", whatever the body said.
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    if (settings != null)
                    {
                        settings.Token = null;
                    }
                    Log.Error($"Request resulted in error {response.ReasonPhrase}");
                    return new RestMessageHandler.TResult
                    {
                        Result = "Unauthorized",
                        IsError = true,
                        IsServerError = false
                    };
                }

                // An empty body is replaced by a message built from the reason phrase, so a failed
                // request always carries some text.
                if (string.IsNullOrEmpty(result))
                {
                    result = "Request failed: No API response body. Details: " + response.ReasonPhrase;
                    Log.Debug(result);
                }

                if (isSearchNewDevicesMsg)
                {
                    Log.Debug($"Search for new devices on protocol instance {settings.ApiIpAddress} failed: {result}");
                }

                // Any status of 500 or above counts as a server error. This includes the 503 that
                // SendClientRequestAsync builds after an HttpRequestException and the 500 that
                // ExecuteHttpRequestsInternalAsync builds when every URL fails. A 408 marks a
                // transport timeout, whether a server sent it or a local cancellation produced it.
                var isServerError = (int)response.StatusCode >= StatusCodes.Status500InternalServerError;
                var isTransportTimeout = response.StatusCode == HttpStatusCode.RequestTimeout;

                return new RestMessageHandler.TResult
                {
                    Result = result,
                    IsError = true,
                    IsServerError = isServerError,
                    IsTransportTimeout = isTransportTimeout
                };
            }
            finally
            {
                // The response is disposed whatever path was taken; everything the caller needs
                // has already been copied into the result string.
                response?.Dispose();
            }
        }

        /// <summary>
        /// Tries the URLs in order and returns the first successful response. With exactly one URL,
        /// the response is returned as is, even on failure. With several URLs, each failure is kept
        /// and a single 500 is returned that lists their codes. For example, three URLs answering
        /// 404, 503 and 408 give a 500 whose reason ends "NotFound, ServiceUnavailable,
        /// RequestTimeout"; if the third succeeded, it would be returned and the other two
        /// disposed.
        /// </summary>
        private async Task<HttpResponseMessage> ExecuteHttpRequestsInternalAsync(ReqRespDefinition msgDefs, AuthorizationType authType, RestSettings restSettings, HttpContentBuilder payloadBuilder, List<Tuple<string, string>> headers, IList<string> urls, long? unixTransactionExpiryTime, string trid = null)
        {
            var responsesFromUnsuccessfulRequests = new List<HttpResponseMessage>();

            try
            {
                foreach (var url in urls)
                {
                    if (string.IsNullOrWhiteSpace(url))
                    {
                        Log.Error($"Empty URL for message definition {msgDefs?.Name}, skipping");
                        continue;
                    }

                    // A new message is built for each URL because an HttpRequestMessage can be
                    // sent only once.
                    using var requestMessage = BuildRequestMessage(msgDefs, payloadBuilder, headers, url);

                    // A null message means a header was incomplete or the verb did not map to a
                    // method. The URL is skipped, and no status code is recorded for it.
                    if (requestMessage is null)
                    {
                        Log.Error($"Failed to build request message for URL {url}");
                        continue;
                    }

                    StatisticsService.Instance.SignalApiInstanceRequestStart();
                    var sw = Stopwatch.StartNew();
                    var response = await SendClientRequestAsync(requestMessage, authType, restSettings, unixTransactionExpiryTime);
                    sw.Stop();
                    StatisticsService.Instance.SignalApiInstanceRequestComplete();
                    StatisticsService.Instance.SignalApiInstanceRequestTime(sw.TotalMilliseconds());

                    var requestContentLength = requestMessage.Content?.Headers.ContentLength ?? 0;

                    // Sent bytes are estimated as the UTF-8 size of the request header text plus
                    // the declared Content-Length, or 0 when unknown. For example, 120 bytes of
                    // header text and a 300-byte body count as 420. Content headers and headers
                    // added by the handler are not counted.
                    var bytesSent = Encoding.UTF8.GetByteCount(requestMessage.Headers.ToString().AsSpan()) + requestContentLength;

                    StatisticsService.Instance.SignalApiInstanceRequestDataSent(bytesSent);

                    if (response.IsSuccessStatusCode)
                    {
                        return response;
                    }

                    if (response.StatusCode == HttpStatusCode.RequestTimeout)
                    {
                        StatisticsService.Instance.SignalTransportTimeout();
                    }

                    // With a single URL, the real response is passed back so the caller sees its
                    // status code and body rather than the summary below.
                    if (urls.Count == 1)
                    {
                        return response;
                    }

                    responsesFromUnsuccessfulRequests.Add(response);
                }

                // Reached when every URL failed or was skipped. If every URL was blank or
                // unbuildable, the list of codes is empty.
                return new HttpResponseMessage(HttpStatusCode.InternalServerError)
                {
                    ReasonPhrase = $"Failed to successfully execute an HTTP request for message definition {msgDefs?.Name} on {urls.Count} URL{(urls.Count == 1 ? "" : "s")}. " +
                                   $"Received the following HTTP error codes: {string.Join(", ", responsesFromUnsuccessfulRequests.Select(resp => resp.StatusCode))}"
                };
            }
            catch (Exception e)
            {
                return new HttpResponseMessage(HttpStatusCode.InternalServerError)
                {
                    ReasonPhrase = $"Exception when executing HTTP requests: {e.Message}"
                };
            }
            finally
            {
                // Disposes only the collected failures. A returned response is never in this list
                // and is owned by the caller.
                responsesFromUnsuccessfulRequests.ForEach(resp => resp?.Dispose());
            }
        }

        /// <summary>
        /// Returns null when any header has an empty name or value, so one bad header rejects the
        /// whole request, or when the verb has no HTTP method. An invalid PayloadContentType, a
        /// header that does not belong on the request or a malformed URL throws instead, and the
        /// caller's catch turns that into a 500.
        /// </summary>
        private static HttpRequestMessage? BuildRequestMessage(ReqRespDefinition msgDefs, HttpContentBuilder payloadBuilder, List<Tuple<string, string>> headers, string url)
        {
            var requestMessage = new HttpRequestMessage();

            var content = payloadBuilder.Build();

            if (content is not null)
            {
                content.Headers.ContentType = MediaTypeHeaderValue.Parse(msgDefs.PayloadContentType);
                requestMessage.Content = content;
            }

            if (headers is not null && headers.Any())
            {
                foreach (var itm in headers)
                {
                    if (!string.IsNullOrEmpty(itm.Item1) && !string.IsNullOrEmpty(itm.Item2))
                    {
                        requestMessage.Headers.Add(itm.Item1, itm.Item2);
                    }
                    else
                    {
                        Log.Error($"no key or value for setting the request header parameters in {itm.ToString()}");
                        return null;
                    }
                }
            }

            var method = msgDefs.GetHttpMethod();
            if (method is null)
            {
                Log.Error($"Can't process verb {msgDefs.Verb}");
                return null;
            }

            requestMessage.Method = method;
            requestMessage.RequestUri = new Uri(url);
            return requestMessage;
        }

        /// <summary>
        /// Never throws to its caller. A real response is returned as received. Cancellation gives
        /// 408, an HttpRequestException gives 503, and any other exception gives 500, each with a
        /// descriptive reason phrase.
        /// </summary>
        private async Task<HttpResponseMessage> SendClientRequestAsync(HttpRequestMessage requestMessage, AuthorizationType authType, RestSettings restSettings, long? unixTransactionExpiryTime)
        {
            HttpResponseMessage response;

            try
            {
                var cts = new CancellationTokenSource();
                try
                {
                    // The cancellation deadline comes from the shared state, based on the
                    // transaction expiry time, which may be null.
                    var timeout = RestStateObject.Instance.CalculateTransactionTransportTimeout(unixTransactionExpiryTime);
                    Log.Debug($"Sending request {requestMessage.RequestUri}. Timeout after {timeout.TotalSeconds}s");

                    cts.CancelAfter(timeout);

                    // The deadline timer starts before waiting for a slot, so time spent queued
                    // counts against it. The wait itself takes no token, however, and a queued
                    // send keeps waiting for a slot even after the deadline has passed.
                    await requestSemaphore.WaitAsync();

                    try
                    {
                        // The Digest path reads ApiKey and ApiSecret from restSettings, so
                        // restSettings must not be null here.
                        if (authType is AuthorizationType.Digest)
                        {
                            response = await Client.SendWithDigestAuthAsync(restSettings.ApiKey, restSettings.ApiSecret, requestMessage, cts.Token);
                        }
                        else
                        {
                            response = await Client.SendAsync(requestMessage, cts.Token);
                        }
                    }
                    finally
                    {
                        requestSemaphore.Release();
                    }

                    Log.Debug($"Response received. Status {response.StatusCode}");

                    return response;
                }
                catch (HttpRequestException ex)
                {
                    var message = ex.InnerException?.Message ?? ex.Message;
                    Log.Warn($"Http request failed: {message}");
                }
                catch (OperationCanceledException)
                {
                    // This catch covers both this method's own deadline and the client-wide
                    // Timeout, because the cancellation exception derives from
                    // OperationCanceledException. Both produce 408, which the caller counts as a
                    // transport timeout.
                    Log.Warn($"Http request timeout: {requestMessage?.RequestUri}");

                    return new HttpResponseMessage(HttpStatusCode.RequestTimeout)
                    {
                        ReasonPhrase = "Request transport timeout limit reached"
                    };
                }
                finally
                {
                    cts.Dispose();
                }

                // Reached only after an HttpRequestException, since every other path returns or
                // throws earlier.
                return new HttpResponseMessage(HttpStatusCode.ServiceUnavailable)
                {
                    ReasonPhrase = $"Failed to execute HTTP request to {requestMessage?.RequestUri}"
                };
            }
            catch (Exception ex)
            {
                // Catches anything else thrown while sending, such as a null Client or null
                // settings on the Digest path.
                Log.Error("Exception when sending HTTP request", ex);
            }

            return new HttpResponseMessage(HttpStatusCode.InternalServerError)
            {
                ReasonPhrase = "Unable to send HTTP request"
            };
        }

        /// <summary>
        /// For Basic and Digest, the only check is that key and secret are non-empty; no request is
        /// made. For Token, a non-empty cached token is accepted at once without looking at its
        /// expiry, and GetApiTokenAsync runs only when no token is cached. The cookie types always
        /// call GetApiTokenAsync, which reuses or refreshes the cached token. Any other
        /// authorization type returns false.
        /// </summary>
        private async Task<bool> CheckDeviceCredentialsAsync(RestAPI apidefs, RestSettings settings)
        {
            switch (apidefs.AuthorizationType)
            {
                case AuthorizationType.NoSecurity:
                    return true;

                case AuthorizationType.Basic:
                case AuthorizationType.Digest:
                    if (!string.IsNullOrEmpty(settings?.ApiKey) && !string.IsNullOrEmpty(settings.ApiSecret))
                    {
                        return true;
                    }

                    break;

                case AuthorizationType.Token:
                    if (!string.IsNullOrEmpty(settings?.Token))
                    {
                        return true;
                    }
                    else if (await GetApiTokenAsync(apidefs, settings) != null)
                    {
                        return true;
                    }

                    Log.Error("Can't obtain an api token");
                    break;

                case AuthorizationType.CookieRetrival:
                case AuthorizationType.CookieRetriveWithXMLRequestBody:
                case AuthorizationType.CookieRetriveWithXMLRequestBodyNCC:
                    if (await GetApiTokenAsync(apidefs, settings) != null)
                    {
                        return true;
                    }

                    Log.Error("Can't obtain an api token");
                    break;
            }

            return false;
        }

        /// <summary>
        /// Returns null without settings. While holding the per-address lock, a missing token leads
        /// to a Token request, and a token whose remaining life is within RefreshTokenWindow leads
        /// to a TokenRefresh request. For example, with a window of 60 and expiry 30 s away, 30 ≤
        /// 60 triggers a refresh; an already expired token gives a negative remaining time and is
        /// also refreshed. This method returns the parsed token but does not itself store it in
        /// settings.
        /// </summary>
        private async Task<string> GetApiTokenAsync(RestAPI apidefs, RestSettings settings)
        {
            if (settings == null)
                return null;

            // GetOrAdd with a value builds a new SemaphoreSlim on every call, but only the
            // instance stored first for an address is ever awaited.
            var tokenSemaphoreSlim = TokenSemaphoresByProtocolInstance.GetOrAdd(settings.ApiIpAddress, new SemaphoreSlim(1, 1));
            await tokenSemaphoreSlim.WaitAsync();

            try
            {
                if (settings.Token == null)
                {
                    return await GetAuthorizationTokenAsync(apidefs, settings, RequestProcessingFlag.Token);
                }

                var timeRemaining = (settings.ExpirationTime - DateTimeOffset.UtcNow).TotalSeconds;
                if (settings.Token != null && timeRemaining > RefreshTokenWindow)
                {
                    return settings.Token;
                }

                return await GetAuthorizationTokenAsync(apidefs, settings, RequestProcessingFlag.TokenRefresh);
            }
            finally
            {
                tokenSemaphoreSlim.Release();
            }
        }

        /// <summary>
        /// Returns null when the API has no message definition for the flag, so a missing
        /// TokenRefresh definition makes a refresh fail. The object list holds only the settings,
        /// so templates are filled from them, and SendHttpClientRequestAsync finds no InputNG:
        /// nothing is cached and no expiry time limits the send.
        /// </summary>
        private async Task<string> GetAuthorizationTokenAsync(RestAPI apidefs, RestSettings settings, RequestProcessingFlag flag)
        {
            var msgDefs = apidefs.GetMessageDef(flag);
            if (msgDefs == null)
            {
                return null;
            }

            var objList = new List<BaseParserObject>
            {
                settings
            };

            if (msgDefs.RequestType != RequestType.HttpClient)
            {
                Log.Error("Authorization token request message definition is not defined as an HTTP request");
                return null;
            }

            using var response = await SendHttpClientRequestAsync(msgDefs, apidefs.AuthorizationType, settings, objList, null);

            if (response != null && response.IsSuccessStatusCode)
            {
                // The token is whatever the parser returns as its result for this definition; the
                // extra output is discarded.
                var payloadParse = RestDataParser.Parse(await response.Content.ReadAsStringAsync(), msgDefs, objList, out _);
                if (!payloadParse.IsError)
                {
                    return payloadParse.Result?.ToString();
                }
            }

            // Reached on a missing or failed response and also on a parse error; in the last case
            // the logged reason phrase belongs to a successful response.
            Log.Error($"Request resulted in error {response?.ReasonPhrase}");
            return null;
        }

        /// <summary>
        /// Payload comes from the stream argument if one is given. Otherwise, when the definition
        /// has a template, it comes from the cached text in the InputNG batch items if caching is
        /// allowed, or is rendered from the template and then cached. Headers follow the same
        /// cache-or-build rule. With neither a stream nor a template there is no payload, which is
        /// rejected only when input is mandatory.
        /// </summary>
        private async Task<HttpResponseMessage> SendHttpClientRequestAsync(ReqRespDefinition msgDefs, AuthorizationType authType, RestSettings restSettings, List<BaseParserObject> objects, Stream existingPayloadStream = null)
        {
            var inputNGData = objects?.FirstOrDefault(o => o is InputNG);

            var inputNG = inputNGData as InputNG;

            var existingPayload = inputNG?.GetBatchValue<string>("ExistingPayloadText");

            var existingHeaders = inputNG?.GetBatchValue<List<Tuple<string, string>>>("ExistingHeadersKey");

            // Defaults to false when there is no InputNG, so caching is allowed but there is
            // nowhere to store the values.
            var preventPayloadAndHeaderCachingBool = inputNG?.GetBatchValue<bool>("PreventPayloadAndHeaderCaching") ?? false;

            var timeToLive = inputNG?.UnixTransactionExpiryTime;

            HttpContentBuilder payloadBuilder = new HttpContentBuilder();

            if (existingPayloadStream != null)
            {
                payloadBuilder.SetPayload(existingPayloadStream);
            }
            else if (!string.IsNullOrEmpty(msgDefs.PayloadTemplate))
            {
                if (!string.IsNullOrWhiteSpace(existingPayload) && !preventPayloadAndHeaderCachingBool)
                {
                    payloadBuilder.SetPayload(existingPayload);
                }
                else
                {
                    var res = JsonParserUtilsNG.GetPayload(objects, msgDefs.PayloadParams, msgDefs.PayloadTemplate, msgDefs.PayloadHandlingFlag);
                    payloadBuilder.SetPayload(res);
                    if (!preventPayloadAndHeaderCachingBool)
                    {
                        inputNG?.AdditionalBatchItems?.TryAdd("ExistingPayloadText", res);
                    }
                }
            }

            List<Tuple<string, string>> headers;
            if (existingHeaders != null && !preventPayloadAndHeaderCachingBool)
            {
                headers = existingHeaders;
            }
            else
            {
                headers = RestDataParser.GetHeaders(objects, msgDefs);
                if (!preventPayloadAndHeaderCachingBool)
                {
                    inputNG?.AdditionalBatchItems?.TryAdd("ExistingHeadersKey", headers);
                }
            }

            try
            {
                var urls = RestDataParser.GetUrl(objects, msgDefs);
                if (urls == null || urls.Count == 0)
                {
                    Log.Error("URl is empty");
                    return new HttpResponseMessage(HttpStatusCode.BadRequest)
                    {
                        ReasonPhrase = "Bad URL"
                    };
                }

                // Checked after the URL, so a request missing both a URL and a payload reports
                // "Bad URL".
                if (msgDefs.InputType == InputType.Mandatory && payloadBuilder.HasNoPayload)
                {
                    Log.Error("No payload found");
                    return new HttpResponseMessage(HttpStatusCode.BadRequest)
                    {
                        ReasonPhrase = "No payload"
                    };
                }

                // Only the first object is cast. When it is not an InputNG, the cast throws, the
                // exception is swallowed and the id stays empty.
                var TransactionIdStr = "";
                if (objects.Count > 0)
                {
                    try
                    {
                        TransactionIdStr = ((InputNG)objects[0]).TransactionId.ToString();
                    }
                    catch (Exception)
                    {
                    }
                }

                return await ExecuteHttpRequestsInternalAsync(msgDefs, authType, restSettings, payloadBuilder, headers, urls, timeToLive, TransactionIdStr);
            }
            catch (Exception ex)
            {
                Log.Error("Exception when preparing to send HTTP request", ex);
                return new HttpResponseMessage(HttpStatusCode.InternalServerError)
                {
                    ReasonPhrase = "Exception when preparing to send HTTP request"
                };
            }
        }
        /// <summary>
        /// Handles only multipart file uploads. The payload must be JSON with
        /// multipartfileupload.filename and multipartfileupload.content, the content holding base64
        /// data. The file is always POSTed to the first URL, whatever the definition's verb. This
        /// path records no statistics and has no per-transaction deadline. A non-success status
        /// makes GetResponseAsync throw a WebException, which leaves this method and
        /// ExecuteRequestAsync.
        /// </summary>
        private async Task<HttpResponseMessage> SendWebRequestRequestAsync(ReqRespDefinition msgDefs, List<BaseParserObject> objects)
        {
            List<Tuple<string, string>> headers;
            string payload = null;

            headers = RestDataParser.GetHeaders(objects, msgDefs);

            if (!string.IsNullOrEmpty(msgDefs.PayloadTemplate))
            {
                payload = JsonParserUtilsNG.GetPayload(objects, msgDefs.PayloadParams, msgDefs.PayloadTemplate, msgDefs.PayloadHandlingFlag);
            }

            var urls = RestDataParser.GetUrl(objects, msgDefs);
            if (string.IsNullOrEmpty(urls.FirstOrDefault()))
            {
                Log.Error("URl is empty");
                return new HttpResponseMessage(HttpStatusCode.BadRequest)
                {
                    ReasonPhrase = "Bad URL"
                };
            }

            var webrequest = (HttpWebRequest)WebRequest.Create(urls.FirstOrDefault());
            if (headers != null && headers.Any())
            {
                foreach (var itm in headers)
                {
                    if (!string.IsNullOrEmpty(itm.Item1) && !string.IsNullOrEmpty(itm.Item2))
                    {
                        webrequest.Headers.Add(itm.Item1, itm.Item2);
                    }
                    else
                    {
                        Log.Error($"no key or value for setting the request header parameters in {itm.ToString()}");
                        return new HttpResponseMessage(HttpStatusCode.BadRequest)
                        {
                            ReasonPhrase = "Bad header"
                        };
                    }
                }
            }

            // check payload
            if (string.IsNullOrEmpty(payload))
            {
                Log.Error("No payload found");
                return new HttpResponseMessage(HttpStatusCode.BadRequest)
                {
                    ReasonPhrase = "No payload"
                };
            }

            string content = null;
            string filename = null;
            try
            {
                var jsonNode = JsonNode.Parse(payload);
                // A missing property yields null, and the chained access then throws. The catch
                // logs it, and the empty check below rejects the message.
                filename = jsonNode["multipartfileupload"]["filename"].ToString();
                content = jsonNode["multipartfileupload"]["content"].ToString();
            }
            catch (Exception ex)
            {
                Log.Debug($"No proper payload found {ex.Message}");
            }

            if (string.IsNullOrEmpty(content) || string.IsNullOrEmpty(filename))
            {
                Log.Error("Invalid message");
                return new HttpResponseMessage(HttpStatusCode.BadRequest)
                {
                    ReasonPhrase = "No payload"
                };
            }
            
            // The content must be valid base64; FromBase64String throws otherwise, and nothing in
            // this method catches it.
            Stream fileStream = new MemoryStream(Convert.FromBase64String(content));

            // The header states the boundary without leading dashes, while the body delimiters add
            // "--" in front of it, as multipart/form-data requires.
            string boundary = "---------------------------" + DateTime.UtcNow.Ticks.ToString("x");
            webrequest.ContentType = "multipart/form-data; boundary=" + boundary;
            webrequest.Method = "POST";

            webrequest.ServerCertificateValidationCallback = CertificateHandler.AllowAnyCertificate;

            boundary = "--" + boundary;

            // The body is written as a delimiter line, a Content-Disposition part named "file"
            // with the filename, an octet-stream Content-Type and a blank line. Then come the raw
            // bytes, a line break and the closing delimiter ending in "--". Line breaks come from
            // Environment.NewLine, so they follow the host platform.
            using (var stream = webrequest.GetRequestStream())
            {
                byte[] array = Encoding.ASCII.GetBytes(boundary + Environment.NewLine);
                stream.Write(array, 0, array.Length);
                // The filename goes into the header as given, encoded as UTF-8.
                array = Encoding.UTF8.GetBytes("Content-Disposition: form-data; name=\"file\"; filename=\"" + filename + "\"" + Environment.NewLine);
                stream.Write(array, 0, array.Length);
                array = Encoding.ASCII.GetBytes("Content-Type: application/octet-stream" + Environment.NewLine + Environment.NewLine);
                stream.Write(array, 0, array.Length);
                fileStream.CopyTo(stream);
                array = Encoding.ASCII.GetBytes(Environment.NewLine);
                stream.Write(array, 0, array.Length);
                var trailer = Encoding.ASCII.GetBytes(boundary + "--");
                stream.Write(trailer, 0, trailer.Length);
            }

            var response = new HttpResponseMessage();

            Log.Debug($"Sending request {webrequest.RequestUri}");

            // Shares the send cap with the HttpClient path, but holds a slot only while waiting
            // for the response; the body has already been written above.
            await requestSemaphore.WaitAsync();

            try
            {
                using (var webresponse = (HttpWebResponse)await webrequest.GetResponseAsync())
                {
                    response.StatusCode = webresponse.StatusCode;
                    using (var sr = new StreamReader(webresponse.GetResponseStream() ?? throw new InvalidOperationException()))
                    {
                        // The body is always wrapped as UTF-8 JSON text whatever the server sent,
                        // so ExecuteRequestAsync reads it as a string.
                        response.Content = new StringContent(sr.ReadToEnd(), Encoding.UTF8, "application/json");
                    }
                }
            }
            finally
            {
                requestSemaphore.Release();
            }

            return response;

        }
    }
}
