using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;

namespace Dratavo.RemoteControl.Server.MobiControlPermissionsClient.Utilities
{
    /// <summary>
    /// Represents HTTP client than can transmit objects over HTTP.
    /// </summary>
    public class HttpClient
    {

        /// <summary>
        /// Underlying <see cref="System.Net.Http.HttpClient" />.
        /// </summary>
        private readonly System.Net.Http.HttpClient _underlyingClient;

        /// <summary>
        /// Represents cookie container.
        /// </summary>
        private readonly CookieContainer _cookiesContainer;

        /// <summary>
        /// Request format.
        /// </summary>
        private readonly RequestFormat _requestFormat;

        /// <summary>
        /// Initializes a new instance of the class. 
        /// </summary>
        public HttpClient()
            : this(null, RequestFormat.Json)
        {
        }

        /// <summary>
        /// Initializes a new instance of the class. 
        /// </summary>
        /// <param name="baseUrl">Base URL.</param>
        /// <param name="requestFormat">Request format.</param>
        public HttpClient(Uri baseUrl, RequestFormat requestFormat)
        {
            CustomHeaders = new Dictionary<string, string>();
            _cookiesContainer = new CookieContainer();
            var handler = new HttpClientHandler {CookieContainer = _cookiesContainer};
            BaseUrl = baseUrl;
            _requestFormat = requestFormat;

            _underlyingClient = new System.Net.Http.HttpClient(handler) {BaseAddress = BaseUrl};
            // The Accept list is cleared first so exactly one media type matching the request
            // format is sent.
            _underlyingClient.DefaultRequestHeaders.Accept.Clear();

            if (_requestFormat == RequestFormat.Json)
            {
                _underlyingClient.DefaultRequestHeaders.Accept.Add(
                    new MediaTypeWithQualityHeaderValue("application/json"));
            }
            else if (_requestFormat == RequestFormat.Xml)
            {
                _underlyingClient.DefaultRequestHeaders.Accept.Add(
                    new MediaTypeWithQualityHeaderValue("application/xml"));
            }

            // This callback is process-wide on ServicePointManager. It affects every HTTP request
            // in the AppDomain and is reassigned each time an instance is constructed. It accepts
            // a certificate only when there are no SSL policy errors.
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Gets or sets custom headers.
        /// </summary>
        public Dictionary<string, string> CustomHeaders { get; private set; }

        /// <summary>
        /// Gets or sets base URL.
        /// </summary>
        public Uri BaseUrl { get; set; }

        /// <summary>
        /// Gets cookies.
        /// </summary>
        public Cookie[] Cookies
        {
            // Only cookies that match BaseUrl are returned, so BaseUrl must be set before reading
            // this.
            get { return _cookiesContainer.GetCookies(BaseUrl).Cast<Cookie>().ToArray(); }
        }

        /// <summary>
        /// Adds client HTTP cookie.
        /// </summary>
        /// <param name="cookie">HTTP cookie.</param>
        public void AddCookie(Cookie cookie)
        {
            // CookieContainer requires the cookie to carry a Domain. A cookie with the same name,
            // domain and path replaces the one already held.
            _cookiesContainer.Add(cookie);
        }

        /// <summary>
        /// Executes specified request depending on the type of specified object.
        /// </summary>
        /// <typeparam name="TResult">Type of object to expect as a result.</typeparam>
        /// <typeparam name="TError">Type of object to expect as a error.</typeparam>
        /// <param name="relativeUrl">Relative URL.</param>
        /// <param name="request">Object to use as a request.</param>
        /// <returns>Request result.</returns>
        public RequestResult<TResult, TError> ExecuteRequest<TResult, TError>(string relativeUrl, object request)
        {
            if (_requestFormat == RequestFormat.Json)
            {
                // The URL is built as plain string concatenation, so BaseUrl must end with "/".
                // For example, ".../MobiControl/DeviceManagement/" + "GetRemoteControlPermissions"
                // gives the operation path.
                Func<Task<HttpResponseMessage>> func = () => _underlyingClient.PostAsJsonAsync(BaseUrl + relativeUrl, request);
                return ExecuteRequestInternal<TResult, TError>(func, new JsonMediaTypeFormatter());
            }

            // Any format other than Json is sent as XML.
            Func<Task<HttpResponseMessage>> xmlFunc = () => _underlyingClient.PostAsXmlAsync(BaseUrl + relativeUrl, request);
            return ExecuteRequestInternal<TResult, TError>(xmlFunc, new XmlMediaTypeFormatter());
        }

        /// <summary>
        /// Executes specified request depending on the type of specified object. Use only for requests that are serialized with a JSON
        /// converter that has a reference to a self-describing type, where the serializer instance is preserving the type information, so these
        /// cannot be used with web-API 2 convention for serialization.
        /// </summary>
        /// <typeparam name="TResult">Type of object to expect as a result.</typeparam>
        /// <typeparam name="TError">Type of object to expect as a error.</typeparam>
        /// <param name="relativeUrl">Relative URL.</param>
        /// <param name="request">Object to use as a request.</param>
        /// <returns>Request result.</returns>
        public RequestResult<TResult, TError> ExecuteJsonSerializedRequest<TResult, TError>(string relativeUrl,
            object request)
        {
            var stringContent = new StringContent(ToJson(request), Encoding.UTF8, "application/json");

            // These headers are added to the content headers, so names that belong only on
            // requests throw. ExecuteRequest does not send them.
            foreach (var customHeader in CustomHeaders)
            {
                stringContent.Headers.Add(customHeader.Key, customHeader.Value);
            }

            Func<Task<HttpResponseMessage>> func = () => _underlyingClient.PostAsync(BaseUrl + relativeUrl, stringContent);
            return ExecuteRequestInternal<TResult, TError>(func, new JsonMediaTypeFormatter());
        }

        /// <summary>
        /// Upload specified stream to the endpoint.
        /// </summary>
        /// <typeparam name="TResult">Result type.</typeparam>
        /// <typeparam name="TError">Error type.</typeparam>
        /// <param name="relativeUrl">Relative URL.</param>
        /// <param name="stream">Stream.</param>
        /// <param name="fileName">File name.</param>
        /// <returns>Result of request.</returns>
        public RequestResult<TResult, TError> UploadFile<TResult, TError>(string relativeUrl, Stream stream, string fileName)
        {
            // Disposing the form also disposes the stream content and the caller's stream, so the
            // stream cannot be reused after this call.
            using (var form = new MultipartFormDataContent("Upload----" + DateTime.Now.ToString(CultureInfo.InvariantCulture)))
            {
                foreach (var customHeader in CustomHeaders)
                {
                    form.Headers.Add(customHeader.Key, customHeader.Value);
                }

                var streamContent = new StreamContent(stream);
                streamContent.Headers.Add("Content-Disposition", "form-data; name=\"file\"; filename=\"" + fileName + "\"");
                streamContent.Headers.Add("Content-Type", "application/octet-stream");
                form.Add(streamContent, "file", fileName);

                var request = new HttpRequestMessage(HttpMethod.Post, BaseUrl + relativeUrl) {Content = form};

                // Blocks the calling thread until the response arrives. Network failures surface
                // as AggregateException.
                var response = _underlyingClient.SendAsync(request).Result;

                if (response.IsSuccessStatusCode)
                {
                    try
                    {
                        return RequestResult<TResult, TError>.CreateAsSuccess(
                            response.Content.ReadAsAsync<TResult>(
                                new[] {new JsonMediaTypeFormatter()}).Result, response.StatusCode);
                    }
                    catch
                    {
                        // Fallback for bodies the Web API JSON formatter cannot read. The
                        // DataContract serializer reads the same response body again.
                        return RequestResult<TResult, TError>.CreateAsSuccess((TResult)new DataContractJsonSerializer(typeof(TResult)).ReadObject(response.Content.ReadAsStreamAsync().Result), response.StatusCode);
                    }
                }

                return CreateResultFromError<TResult, TError>(response);
            }
        }

        /// <summary>
        /// Executes specified request depending on the type of specified object.
        /// </summary>
        /// <typeparam name="TResult">Type of object to expect as a result.</typeparam>
        /// <typeparam name="TError">Type of object to expect as a error.</typeparam>
        /// <param name="func">Asynchronous function.</param>
        /// <param name="formatter">Media formatter.</param>
        /// <returns>Request result.</returns>
        private static RequestResult<TResult, TError> ExecuteRequestInternal<TResult, TError>(Func<Task<HttpResponseMessage>> func, MediaTypeFormatter formatter)
        {
            // Blocks the calling thread until the response arrives. Network failures and timeouts
            // surface as AggregateException.
            var response = func().Result;

            if (response.IsSuccessStatusCode)
            {
                return CreateResultFromSuccess<TResult, TError>(response);
            }

            return CreateResultFromError<TResult, TError>(response);
        }

        /// <summary>
        /// Creates result from a HTTP response message with <see cref="HttpStatusCode" /> error status code.
        /// </summary>
        /// <typeparam name="TResult">Type of request result.</typeparam>
        /// <typeparam name="TError">Type of request error.</typeparam>
        /// <param name="response">HTTP response message.</param>
        /// <returns>Request result.</returns>
        private static RequestResult<TResult, TError> CreateResultFromError<TResult, TError>(
            HttpResponseMessage response)
        {
            // The text is read first so it is kept even when the body cannot be parsed as TError.
            // Reading as a string buffers the content, so the stream read below sees the same
            // body.
            var errorText = response.Content.ReadAsStringAsync().Result;

            try
            {
                return RequestResult<TResult, TError>.CreateAsFailure(
                    (TError)new DataContractJsonSerializer(typeof (TError)).ReadObject(
                        response.Content.ReadAsStreamAsync().Result), errorText,
                    response.StatusCode);
            }
            catch
            {
                // If the body is not valid TError JSON, only the raw text and the status code are
                // kept.
                return RequestResult<TResult, TError>.CreateAsFailure(errorText, response.StatusCode);
            }
        }

        /// <summary>
        /// Creates result from a HTTP response message with <see cref="HttpStatusCode" /> success status code.
        /// </summary>
        /// <typeparam name="TResult">Type of request result.</typeparam>
        /// <typeparam name="TError">Type of request error.</typeparam>
        /// <param name="response">HTTP response message.</param>
        /// <returns>Request result.</returns>
        private static RequestResult<TResult, TError> CreateResultFromSuccess<TResult, TError>(
            HttpResponseMessage response)
        {
            // DataContractJsonSerializer is tried first and the Web API formatters second.
            // HttpClient buffers the response body by default, so the fallback can read it again.
            try
            {
                var result =
                    (TResult)new DataContractJsonSerializer(typeof (TResult)).ReadObject(
                        response.Content.ReadAsStreamAsync().Result);

                return RequestResult<TResult, TError>.CreateAsSuccess(result, response.StatusCode);
            }
            catch
            {
                return
                    RequestResult<TResult, TError>.CreateAsSuccess(
                        response.Content.ReadAsAsync<TResult>().Result, response.StatusCode);
            }
        }

        /// <summary>
        /// Represents object as json data.
        /// </summary>
        /// <param name="instance">Object to serialize.</param>
        /// <returns>Data in json format.</returns>
        private static string ToJson(object instance)
        {
            // Arguments: no known types, no graph size limit, extension data ignored, and type
            // information always emitted. Every object therefore carries a "__type" hint.
            var serializer = new DataContractJsonSerializer(instance.GetType(), new DataContractJsonSerializerSettings { KnownTypes = new Type[0], MaxItemsInObjectGraph = int.MaxValue, IgnoreExtensionDataObject = true, EmitTypeInformation = System.Runtime.Serialization.EmitTypeInformation.Always });

            using (var ms = new MemoryStream())
            {
                serializer.WriteObject(ms, instance);
                // UTF-8 matches the encoding DataContractJsonSerializer writes by default.
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }
    }
}
