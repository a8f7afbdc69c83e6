/*
 * Sends one REST call described by a message definition, trying each URL in the definition's URL
 * list in turn until one answers with a success status. The payload, headers and URLs are all
 * derived from the parser objects through JsonParserUtilsNG and RestDataParser, and they are
 * checked before any request is sent. Failed checks come back as synthesized 400 responses with a
 * reason phrase, not as exceptions, while an unsupported verb yields null. The private helpers
 * below dispatch a verb through HttpClient's convenience methods and turn a response body into
 * text, with binary media returned as base64.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Threading.Tasks;
using Serilog;
using Dratavo.IoT.Protocols.Stacks.Base.JsonParser;
using Dratavo.IoT.Protocols.Stacks.Base.ParserObjects;

namespace Dratavo.IoT.Protocols.Stacks.Rest.Utilities
{
    public class HttpClientHelper
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Handles the HTTP client request
        /// </summary>
        public static async Task<HttpResponseMessage> SendHttpClientRequestAsync(HttpClient client,
            string msgId,
            RestAPI apiDefintions,
            List<BaseParserObject> objects)
        {
            StringContent                  payload  = null;
            List<Tuple<string, string>> headers  = null;

            // An unknown msgId is reported as a synthesized 400, so callers can treat it like any
            // other failed response.
            var msgDefs = apiDefintions.GetMessageDefinition(msgId);
            if (msgDefs == null)
            {
                Log.Error("message defintion for message id {MsgId} not found", msgId);
                return new HttpResponseMessage(HttpStatusCode.BadRequest) { ReasonPhrase = "Bad request" };
            }

            // The payload is rendered before the URL checks; a null or empty result means the
            // request goes out without a body.
            var payloadString = JsonParserUtilsNG.GetPayload(objects, msgDefs.PayloadParams, msgDefs.PayloadTemplate, msgDefs.PayloadHandlingFlag);
            headers = RestDataParser.GetHeaders(objects, msgDefs);

            if (!string.IsNullOrEmpty(payloadString))
            {
                payload = new StringContent(payloadString);
                // MediaTypeHeaderValue.Parse throws FormatException if PayloadContentType is not a
                // valid media type; ReqRespDefinition defaults it to application/json.
                payload.Headers.ContentType = MediaTypeHeaderValue.Parse(msgDefs.PayloadContentType);
                Log.Debug("Request payload: {PayloadText}", payloadString);
            }

            // Get URL array
            var url = RestDataParser.GetUrl(objects, msgDefs);

            // GetUrl may return several candidate URLs, which act as fallbacks tried in order by
            // the loop below.
            if ((url == null) || (url.Count == 0))
            {
                Log.Error("URl is empty");
                return new HttpResponseMessage(HttpStatusCode.BadRequest) { ReasonPhrase = "Bad URL"};
            }

            // Only definitions marked Mandatory insist on a body; any other input type may be sent
            // with none.
            if ((msgDefs.InputType == InputType.Mandatory) && (payload == null))
            {
                Log.Error("No payload found");
                return new HttpResponseMessage(HttpStatusCode.BadRequest) { ReasonPhrase = "No payload" };
            }

            // result keeps the outcome of the latest attempt that produced one, so after the loop
            // it holds the last non-success response or synthesized 503, or null if every attempt
            // timed out.
            HttpResponseMessage result = null;
            foreach (string s in url)
            {
                // An empty entry aborts the whole call with a 400, even when earlier URLs in the
                // list were already tried.
                if (string.IsNullOrEmpty(s))
                {
                    Log.Error("URl is empty");
                    return new HttpResponseMessage(HttpStatusCode.BadRequest) { ReasonPhrase = "Bad URL." };
                }

                // A fresh HttpRequestMessage is built for each URL because HttpClient refuses to
                // send the same request message twice.
                var request = new HttpRequestMessage();

                if (headers != null && headers.Any())
                {
                    foreach (var header in headers)
                    {
                        // Every header needs both a name and a value; a single incomplete pair
                        // rejects the call before anything is sent to this URL.
                        if (!string.IsNullOrEmpty(header.Item1) && (!string.IsNullOrEmpty(header.Item2)))
                        {
                            request.Headers.Add(header.Item1, header.Item2);
                        }
                        else
                        {
                            Log.Error(
                                "no key or value for setting the request header parameters in {Tuple}",
                                header);
                            return new HttpResponseMessage(HttpStatusCode.BadRequest)
                            {
                                ReasonPhrase = "Bad header"
                            };
                        }
                    }
                }

                // Only PUT and POST attach the payload; GET and DELETE leave it off even when one
                // was rendered. Matching is case-sensitive, so "get" falls to the default branch.
                switch (msgDefs.Verb)
                {
                    case "GET":
                        request.Method = HttpMethod.Get;
                        break;
                    case "PUT":
                        request.Method = HttpMethod.Put;
                        request.Content = payload;
                        break;
                    case "POST":
                        request.Method = HttpMethod.Post;
                        request.Content = payload;
                        break;
                    case "DELETE":
                        request.Method = HttpMethod.Delete;
                        break;
                    default:
                        Log.Error("Can't process verb {MsgDefsVerb}", msgDefs.Verb);
                        return null;
                }

                // new Uri throws UriFormatException for a malformed or relative entry, and that
                // exception is not caught in this method.
                request.RequestUri = new Uri(s);

                // The transaction id only appears in log lines; if the first object is not an
                // InputNG the cast throws, the exception is swallowed and trid stays empty.
                string trid = "";
                if (objects.Count > 0)
                {
                    try
                    {
                        trid = ((InputNG)objects[0]).TransactionId.ToString();
                    }
                    catch (Exception)
                    {
                        // ignore
                    }
                }

                try
                {
                    Log.Debug("Sending request {RequestMessageRequestUri}. trid:{Trid}", request.RequestUri, trid);
                    var sw = Stopwatch.StartNew();
                    result = await client.SendAsync(request)
                        .ConfigureAwait(false);
                    Log.Debug("Response for trid:{Trid} received. Status {ResultStatusCode} took {SwElapsedMilliseconds}ms", trid, result.StatusCode, sw.ElapsedMilliseconds);
                    // A non-success status is kept in result and the loop moves on to the next URL
                    // instead of returning it.
                    if (result.IsSuccessStatusCode)
                    {
                        return result;
                    }
                }
                catch (HttpRequestException ex)
                {
                    // The inner exception's message is preferred when present and becomes the
                    // reason phrase of the synthesized 503.
                    var message = ex.InnerException?.Message ?? ex.Message;

                    result = new HttpResponseMessage(HttpStatusCode.ServiceUnavailable)
                    {
                        ReasonPhrase = message
                    };
                    Log.Warning("Http request failed: {Message} trid:{Trid}", message, trid);
                }
                catch (OperationCanceledException)
                {
                    // HttpClient reports its own timeout as TaskCanceledException, which derives
                    // from OperationCanceledException; result is left as it was.
                    Log.Warning("Http request timeout: {Url} trid:{Trid}", s, trid);
                }
            }

            return result;
        }

        /// <summary>
        /// Dispatches by verb through the HttpClient convenience methods using the URL string, so
        /// no definition headers are attached to these requests.
        /// </summary>
        private static async Task<HttpResponseMessage> PerformRequest(HttpClient client, ReqRespDefinition msgDefs, string url, StringContent payload)
        {
            switch (msgDefs.Verb)
            {
                case "GET":
                    return await client.GetAsync(url)
                        .ConfigureAwait(false);

                case "PUT":
                    return await RequestPut(client, url, payload)
                    .ConfigureAwait(false);

                case "POST":
                    return await RequestPost(client, url, payload)
                        .ConfigureAwait(false);

                case "DELETE":
                    return await client.DeleteAsync(url)
                        .ConfigureAwait(false);
                default:
                    Log.Error("Can't process verb {MsgDefsVerb}", msgDefs.Verb);
                    return null;
            }
        }

        private static async Task<HttpResponseMessage> RequestPost(HttpClient client, string url, StringContent payload)
        {
            return await RequestWithPayload(client, url, payload, true)
                .ConfigureAwait(false);
        }

        private static async Task<HttpResponseMessage> RequestPut(HttpClient client, string url, StringContent payload)
        {
            return await RequestWithPayload(client, url, payload, false)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// POST and PUT share this path; without a payload nothing is sent and a bare 400 is
        /// returned.
        /// </summary>
        private static async Task<HttpResponseMessage> RequestWithPayload(HttpClient client, string url, StringContent payload, bool post)
        {
            if (payload != null)
            {
                if (post)
                {
                    return await client.PostAsync(url, payload)
                        .ConfigureAwait(false);
                }
                else
                {
                    return await client.PutAsync(url, payload)
                        .ConfigureAwait(false);
                }
            }
            else
            {
                Log.Error("No payload in POST request");
                return new HttpResponseMessage(HttpStatusCode.BadRequest);
            }
        }

        private static async Task<string> ProcessResponse(HttpResponseMessage response)
        {
            var responseMediaType = response.Content.Headers.ContentType?.MediaType ?? string.Empty;
            // Image and octet-stream bodies are read as bytes and base64-encoded so binary data
            // survives as a string; a missing Content-Type counts as empty and is read as text.
            // The check is a substring match, so image/png and application/octet-stream both
            // qualify.
            if (responseMediaType.Contains("image") || responseMediaType.Contains("octet-stream"))
            {
                var content = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                return Convert.ToBase64String(content);
            }

            return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        }
    }
}
