/*
 * Turns a named message definition and a list of parser objects into HTTP requests, and sends them
 * with an HttpClient supplied by the caller. SendHttpClientRequestAsync looks up the definition
 * and asks JsonParserUtilsNG and RestDataParser for the body, headers and candidate URLs. It
 * validates them, then tries each URL in turn until one answers with a success status. Validation
 * failures come back as synthetic 400 responses rather than exceptions. The private helpers
 * provide a verb dispatch built on HttpClient's convenience methods and a reader that returns
 * binary bodies as Base64; the class shares no state beyond its static logger.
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
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Stacks.Base.JsonParser;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;

namespace Dratavo.Connect.Protocols.Stacks.Rest.Utilities
{
    public class HttpClientHelper
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Returns the first success response; otherwise it returns whatever the last attempted URL
        /// left behind. For two URLs where the first answers 500 and the second times out, the 500
        /// response is returned; if every attempt times out, the result is null. Only
        /// HttpRequestException and OperationCanceledException are caught, so anything else reaches
        /// the caller, such as a malformed URL rejected by the Uri constructor.
        /// </summary>
        public static async Task<HttpResponseMessage> SendHttpClientRequestAsync(HttpClient client, string msgId,
            RestAPI apiDefintions, List<BaseParserObject> objects)
        {
            StringContent payload = null;
            var msgDefs = apiDefintions.GetMessageDefinition(msgId);
            if (msgDefs == null)
            {
                Log.Error("message defintion for message id {MsgId} not found", msgId);
                return new HttpResponseMessage(HttpStatusCode.BadRequest)
                {
                    ReasonPhrase = "Bad request"
                };
            }
            // An empty result means no body. The payload is built once, and the same content
            // object is attached to every attempt.
            var reqPayload = JsonParserUtilsNG.GetPayload(objects, msgDefs.PayloadParams, msgDefs.PayloadTemplate, msgDefs.PayloadHandlingFlag);
            var headers = RestDataParser.GetHeaders(objects, msgDefs);

            if (!string.IsNullOrEmpty(reqPayload))
            {
                payload = new StringContent(reqPayload);
                // MediaTypeHeaderValue.Parse throws on a malformed PayloadContentType, so the
                // definition's content type must be a valid media type.
                payload.Headers.ContentType = MediaTypeHeaderValue.Parse(msgDefs.PayloadContentType);
                Log.Debug("Request payload: {PayloadText}", reqPayload);
            }

            var urls = RestDataParser.GetUrl(objects, msgDefs);
            if (urls is null || urls.Count == 0)
            {
                Log.Error("URl is empty");
                return new HttpResponseMessage(HttpStatusCode.BadRequest)
                {
                    ReasonPhrase = "Bad URL"
                };
            }

            // This check runs after URL validation, so a definition with both a bad URL and a
            // missing mandatory payload reports Bad URL.
            if (msgDefs.InputType == InputType.Mandatory && payload is null)
            {
                Log.Error("No payload found");
                return new HttpResponseMessage(HttpStatusCode.BadRequest)
                {
                    ReasonPhrase = "No payload"
                };
            }

            HttpResponseMessage httpResponseMessage = null;
            foreach (var url in urls)
            {
                // An empty entry aborts the whole send, including any later URLs that have not
                // been tried yet.
                if (string.IsNullOrEmpty(url))
                {
                    Log.Error("URl is empty");
                    return new HttpResponseMessage(HttpStatusCode.BadRequest)
                    {
                        ReasonPhrase = "Bad URL."
                    };
                }

                // Create a new request object every time.
                var request = new HttpRequestMessage();

                if (headers != null && headers.Any())
                {
                    // Setting the headers parameters
                    foreach (var tup in headers)
                    {
                        // A single header with a blank name or value rejects the whole request;
                        // headers are not skipped one by one.
                        if (!string.IsNullOrEmpty(tup.Item1) && !string.IsNullOrEmpty(tup.Item2))
                            request.Headers.Add(tup.Item1, tup.Item2);
                        else
                        {
                            Log.Error("no key or value for setting the request header parameters in {Tuple}", tup);
                            return new HttpResponseMessage(HttpStatusCode.BadRequest)
                            {
                                ReasonPhrase = "Bad header"
                            };
                        }
                    }
                }

                // Only PUT and POST carry the payload. When the input is not mandatory and no
                // payload was built, they are sent with no body.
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
                        // An unrecognised verb yields null rather than an error response, so
                        // callers must handle a null result.
                        return null;
                }

                request.RequestUri = new Uri(url);
                var trid = "";
                //mostly all downloads will have an inputNG in the objects, hence add a trid that will give correlation between send/received msgs
                if (objects.Count > 0)
                {
                    try
                    {
                        // The cast throws when the first object is not an InputNG. The empty catch
                        // then leaves trid empty, which only affects logging.
                        trid = ((InputNG)objects[0]).TransactionId.ToString();
                    }
                    catch (Exception)
                    {
                    }
                }
                try
                {
                    Log.Debug("Sending request {RequestMessageRequestUri}. trid:{Trid}", request.RequestUri, trid);
                    Stopwatch sw = Stopwatch.StartNew();
                    httpResponseMessage = await client.SendAsync(request).ConfigureAwait(false);
                    Log.Debug("Response for trid:{Trid} received. Status {ResultStatusCode} took {SwElapsedMilliseconds}ms", trid, httpResponseMessage.StatusCode, sw.ElapsedMilliseconds);

                    // A non-success response is kept as the fallback result, and the loop moves on
                    // to the next URL.
                    if (httpResponseMessage.IsSuccessStatusCode)
                    {
                        return httpResponseMessage;
                    }
                }
                catch (HttpRequestException reqEx)
                {
                    // Prefers the inner exception's message, when there is one, as the reason
                    // phrase of the synthetic 503 response.
                    var errorMessage = reqEx.InnerException?.Message ?? reqEx.Message;
                    httpResponseMessage = new HttpResponseMessage(HttpStatusCode.ServiceUnavailable) { ReasonPhrase = errorMessage }; ;
                    // exception message format <The SSL connection could not be established, see inner exception.>
                    Log.Warning("Http request failed: {Message} trid:{Trid}", errorMessage, trid);
                }
                catch (OperationCanceledException)
                {
                    // HttpClient reports its timeout as a cancellation. The result from an earlier
                    // URL, if any, is left unchanged.
                    Log.Warning("Http request timeout: {Url} trid:{Trid}", url, trid);
                }
            }

            return httpResponseMessage;
        }

        /// <summary>
        /// Maps the verb onto GetAsync, PutAsync, PostAsync or DeleteAsync without any custom
        /// headers, and returns null for any other verb.
        /// </summary>
        private static async Task<HttpResponseMessage> PerformRequest(HttpClient client, ReqRespDefinition msgDefs,
            string url, StringContent payload)
        {
            switch (msgDefs.Verb)
            {
                case "GET":
                    return await client.GetAsync(url).ConfigureAwait(false);
                case "PUT":
                    return await RequestPut(client, url, payload).ConfigureAwait(false);
                case "POST":
                    return await RequestPost(client, url, payload).ConfigureAwait(false);
                case "DELETE":
                    return await client.DeleteAsync(url).ConfigureAwait(false);
            }

            Log.Error("Can't process verb {MsgDefsVerb}", msgDefs.Verb);
            return null;
        }
        private static async Task<HttpResponseMessage> RequestPost(HttpClient client, string url, StringContent payload)
        {
            return await RequestWithPayload(client, url, payload, true).ConfigureAwait(false);
        }
        private static async Task<HttpResponseMessage> RequestPut(HttpClient client, string url, StringContent payload)
        {
            return await RequestWithPayload(client, url, payload, false).ConfigureAwait(false);
        }
        /// <summary>
        /// A missing payload produces a 400 response for both POST and PUT without calling the
        /// server.
        /// </summary>
        private static async Task<HttpResponseMessage> RequestWithPayload(HttpClient client, string url, StringContent payload, bool post)
        {
            if (payload != null)
            {
                if (post)
                    return await client.PostAsync(url, payload).ConfigureAwait(false);
                return await client.PutAsync(url, payload).ConfigureAwait(false);
            }

            Log.Error("No payload in POST request");
            return new HttpResponseMessage(HttpStatusCode.BadRequest);
        }
        /// <summary>
        /// Bodies whose media type contains "image" or "octet-stream", such as image/png or
        /// application/octet-stream, are read as bytes and returned as Base64. Anything else,
        /// including a missing Content-Type, is read as text.
        /// </summary>
        private static async Task<string> ProcessResponse(HttpResponseMessage response)
        {
            var mt = response.Content.Headers.ContentType?.MediaType ?? string.Empty;

            // check for specific media types
            if (mt.Contains("image") || mt.Contains("octet-stream"))
                return Convert.ToBase64String(await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false));
            return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        }
    }
}
