using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Threading.Tasks;
using log4net;
using Dratavo.IoT.Protocols.Utilities.PACommon;

namespace Dratavo.IoT.Protocols.Stacks.Rest.Utilities
{
    public class HttpClientHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static async Task<string> ExecuteRequest(string reqName, RestAPI apidefs,
            List<IParserDataObject> objects,
            HttpClient client, ContentTypeContext context)
        {
            try
            {
                var response =
                    await SendHttpClientRequest(client, reqName, apidefs, objects, context).ConfigureAwait(false);
                if (response != null && response.IsSuccessStatusCode)
                {
                    return await ProcessResponse(response);
                }

                Log.Error("Request resulted in error " + response?.ReasonPhrase);
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
            }

            return null;
        }

        public static async Task<HttpResponseMessage> SendHttpClientRequest(HttpClient client, string msgId,
            RestAPI apiDefintions, List<IParserDataObject> objects, ContentTypeContext context)
        {
            var msgDefs = apiDefintions.GetMessageDef(msgId);
            if (msgDefs == null)
            {
                Log.Error("message defintion for message id " + msgId + " not found");
                return new HttpResponseMessage(HttpStatusCode.BadRequest) { ReasonPhrase = "Bad request" };
            }

            var url = context.GetUrl(objects, msgDefs);
            if (string.IsNullOrEmpty(url))
            {
                Log.Error("URl is empty");
                return new HttpResponseMessage(HttpStatusCode.BadRequest) { ReasonPhrase = "Bad URL." };
            }

            var reqHeaders = context.GetHeaders(objects, msgDefs);
            if (reqHeaders != null && reqHeaders.Any())
            {
                foreach (var kvp in reqHeaders)
                {
                    if (string.IsNullOrEmpty(kvp.Item1) || string.IsNullOrEmpty(kvp.Item2))
                    {
                        Log.Error(string.Format("no key or value for setting the request header parameters in {0}", kvp));
                        return new HttpResponseMessage(HttpStatusCode.BadRequest) { ReasonPhrase = "Bad header" };
                    }

                    client.DefaultRequestHeaders.Remove(kvp.Item1);
                    client.DefaultRequestHeaders.Add(kvp.Item1, kvp.Item2);
                }
            }

            var payload = ParsePayload(objects, context, msgDefs);
            if (msgDefs.InputType == InputType.Mandatory && payload == null)
            {
                Log.Error("No payload found");
                return new HttpResponseMessage(HttpStatusCode.BadRequest) { ReasonPhrase = "No payload" };
            }

            return await PerformRequest(client, msgDefs, url, payload);
        }

        private static StringContent ParsePayload(List<IParserDataObject> objects, ContentTypeContext context,
            ReqRespDefinition msgDefs)
        {
            var result = context.GetPayload(objects, msgDefs);
            if (string.IsNullOrEmpty(msgDefs.PayloadTemplate) || string.IsNullOrEmpty(result))
            {
                return null;
            }

            return new StringContent(result) { Headers = { ContentType = MediaTypeHeaderValue.Parse(msgDefs.PayloadContentType) } };
        }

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
                default:
                    Log.Error("Can't process verb " + msgDefs.Verb);
                    return null;
            }
        }

        private static async Task<HttpResponseMessage> RequestPost(HttpClient client, string url, StringContent payload)
        {
            return await RequestWithPayload(client, url, payload, true).ConfigureAwait(false);
        }

        private static async Task<HttpResponseMessage> RequestPut(HttpClient client, string url, StringContent payload)
        {
            return await RequestWithPayload(client, url, payload, false).ConfigureAwait(false);
        }

        private static async Task<HttpResponseMessage> RequestWithPayload(HttpClient client, string url,
            StringContent payload, bool post)
        {
            HttpResponseMessage responseMessage;
            if (payload != null)
            {
                if (post)
                {
                    responseMessage = await client.PostAsync(url, payload).ConfigureAwait(false);
                }
                else
                {
                    responseMessage = await client.PutAsync(url, payload).ConfigureAwait(false);
                }
            }
            else
            {
                Log.Error("No payload in POST request");
                responseMessage = new HttpResponseMessage(HttpStatusCode.BadRequest);
            }

            return responseMessage;
        }

        private static async Task<string> ProcessResponse(HttpResponseMessage response)
        {
            var ctype = response.Content.Headers.ContentType?.MediaType ?? string.Empty;
            
            return ctype.Contains("image") || ctype.Contains("octet-stream") ? Convert.ToBase64String(await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false)) : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            
        }
    }
}
