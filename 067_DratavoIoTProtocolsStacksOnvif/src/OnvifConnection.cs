/*
 * Sends SOAP requests and raw file uploads to ONVIF devices over HTTP and turns every outcome into
 * an OnvifRequestResult instead of throwing. Both send paths take a client named OnvifHttpClient
 * from the factory, apply the caller's timeout, and hold the shared semaphore only around the send
 * itself. SOAP replies are reduced to their body element, with SOAP faults, timeouts, and server
 * or authorization errors flagged separately for callers. The runner creates one instance,
 * registers it with the message handler, and calls Init and Start, which do nothing here.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Protocols.Stacks.Base.Communication;

using IConnection = Dratavo.IoT.Protocols.Stacks.Base.Communication.IConnection;

namespace Dratavo.IoT.Protocols.Stacks.Onvif
{
    /// <summary>
    /// Implementation of the ONVIF connection interface.
    /// </summary>
    internal class OnvifConnection : IOnvifConnection
    {
        /// <summary>
        /// Both send methods share this semaphore, so at most 5000 sends are in flight at once on
        /// this connection. Each WaitAsync is paired with a Release in a finally block, so a send
        /// that throws cannot leak a slot.
        /// </summary>
        private SemaphoreSlim requestSemaphore = new SemaphoreSlim(5000);

        public OnvifConnection(IHttpClientFactory httpClientFactory)
        {
            HttpClientFactory = httpClientFactory;
        }

        private IHttpClientFactory HttpClientFactory { get; }

        public void Init()
        {
            // Nothing to do but needed as part of the contract.
        }

        public void Start()
        {
            // Nothing to do but needed as part of the contract.
        }

        public void Close()
        {
            // Nothing to do but needed as part of the contract.
        }

        public async Task<OnvifRequestResult> PerformRequestAsync(string endpoint, string payload, string requestId, TimeSpan timeout)
        {
            OnvifRequestResult result = new OnvifRequestResult();

            try
            {
                HttpClient client = HttpClientFactory.CreateClient("OnvifHttpClient");
                // Each CreateClient call returns a new HttpClient, so setting the timeout here
                // affects only this request.
                client.Timeout = timeout;

                Log.Debug($"Performing request to {endpoint} with ID {requestId}");

                StringContent content = new StringContent(payload, Encoding.UTF8, "application/soap+xml");

                // The slot is released once PostAsync returns, so parsing the response below does
                // not hold up other requests.
                await this.requestSemaphore.WaitAsync().ConfigureAwait(false);
                HttpResponseMessage response;
                try
                {
                    response = await client.PostAsync(endpoint, content).ConfigureAwait(false);
                }
                finally
                {
                    this.requestSemaphore.Release();
                }

                Stream responseContentStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);

                // A failed status is only logged here. The body is still parsed, so a SOAP fault
                // inside an error reply still reaches the caller.
                if (!response.IsSuccessStatusCode)
                {
                    Log.Error($"Request to {endpoint} with ID {requestId} failed with status code {response.StatusCode}");
                }
                
                XDocument responseContent = await XDocument.LoadAsync(responseContentStream, LoadOptions.None, default).ConfigureAwait(false);
                // The lookups below use unqualified names such as Envelope and Body. In LINQ to
                // XML these match only elements that have no namespace.
                responseContent.RemoveAllNamespaces();
                XElement responseBody = responseContent.Element("Envelope")?.Element("Body");

                if (responseBody == null || !responseBody.HasElements)
                {
                    Log.Error($"Response from {endpoint} for request ID {requestId} does not contain a message body");
                    return result;
                }

                result.ResponseBody = responseBody;

                // A fault returns before Success and ProtocolError are set. For example, a 500
                // reply carrying a Fault yields only ResponseBody and FaultReason, which is taken
                // from the text of the first child of Reason.
                if (responseBody.Element("Fault") is XElement fault)
                {
                    Log.Error($"Request to {endpoint} with ID {requestId} faulted: {fault}");
                    result.FaultReason = fault.Element("Reason")?.FirstElement()?.Value;
                    return result;
                }

                result.Success = response.IsSuccessStatusCode;
                // This is reached only for bodies without a fault. A 503 or 401 reply sets
                // ProtocolError, while a 404 leaves it unset and leaves Success false.
                if ((int)response.StatusCode >= 500 || response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    result.ProtocolError = true;
                }
            }
            catch (OperationCanceledException)
            {
                // HttpClient reports its own timeout as a TaskCanceledException, which derives
                // from OperationCanceledException and is caught here.
                Log.Warn($"Request to {endpoint} with ID {requestId} timed out");
                result.Timeout = true;
            }
            catch (Exception ex)
            {
                // Any other failure, including a body that is not valid XML, returns the result
                // with none of its fields set by this method.
                Log.Error($"Exception when performing request to {endpoint} with ID {requestId}", ex);
            }

            return result;
        }

        /// <summary>
        /// Sends the stream's bytes as one application/octet-stream POST through
        /// SendWithDigestAuthAsync, using the settings' ApiKey and ApiSecret. Each failure path it
        /// handles puts a readable reason in FaultReason.
        /// </summary>
        public async Task<OnvifRequestResult> PerformFileUploadAsync(string endpoint, Stream dataStream, TimeSpan timeout, OnvifSettings settings)
        {
            var result = new OnvifRequestResult();
            try
            {
                HttpClient client = HttpClientFactory.CreateClient("OnvifHttpClient");
                client.Timeout = timeout;

                Log.Debug($"Performing file upload request to {endpoint}");
                var data = await dataStream.ToArrayAsync().ConfigureAwait(false);
                if (data == null)
                {
                    result.Success = false;
                    result.FaultReason = "No data to upload to device";
                    return result;
                } 

                await requestSemaphore.WaitAsync().ConfigureAwait(false);
                HttpResponseMessage response;
                try
                {
                    var request = new HttpRequestMessage(HttpMethod.Post, endpoint);
                    request.Content = new ByteArrayContent(data);
                    request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                    // The data is fully buffered first, so the exact length is known and set on
                    // the request.
                    request.Content.Headers.ContentLength = data.Length;

                    response = await client.SendWithDigestAuthAsync(
                        settings.ApiKey, settings.ApiSecret,
                        request);
                }
                finally
                {
                    this.requestSemaphore.Release();
                }

                if (!response.IsSuccessStatusCode)
                {
                    Log.Error($"File upload request to {endpoint} failed with status code {response.StatusCode}");
                    // A 415 reply is reported as an unsupported file. Any other error status gets
                    // the generic device error text.
                    result.FaultReason =
                        response.StatusCode == HttpStatusCode.UnsupportedMediaType
                            ? "Device does not support this file"
                            : "Error occured on device when processing this file";
                }

                result.Success = true;
            }
            catch (OperationCanceledException)
            {
                Log.Warn($"File upload request to {endpoint} timed out");
                result.FaultReason = "Timed out when uploading file";
            }
            catch (Exception ex)
            {
                Log.Error($"Exception when performing file upload request to {endpoint}", ex);
                result.FaultReason = "Exception when performing file upload request";
            }

            return result;
        }

        /// <summary>
        /// Both listener methods throw NotSupportedException, so nothing can register for messages
        /// on this connection.
        /// </summary>
        public void AddListener(IMessageHandler listener, string eventName = null, Func<IListenerManager, EventArgs, Task> callback = null, int listenerPriorityForEvent = 0)
        {
            throw new NotSupportedException();
        }

        public void RemoveListener(IMessageHandler listener, string eventName = null)
        {
            throw new NotSupportedException();
        }

        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()?.DeclaringType);
    }
}
