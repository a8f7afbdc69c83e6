/*
 * Sends ONVIF SOAP requests and firmware file uploads over HTTP clients taken from the factory
 * under the name "OnvifHttpClient", and turns each reply into an OnvifRequestResult. Both send
 * paths share one semaphore, which caps concurrent sends on this instance. The lifecycle and
 * listener methods are empty, so the connection holds no state beyond the factory and the
 * semaphore. Failures are logged and reported through the result flags, not thrown.
 */
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Stacks.Base.Communication;
using System;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Connect.Protocols.Stacks.Onvif
{
	internal class OnvifConnection : IOnvifConnection
	{
		private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()?.DeclaringType);
		/// <summary>
		/// The 5000 slots are shared by PerformRequestAsync and PerformFileUploadAsync, so together
		/// they have at most 5000 sends in flight.
		/// </summary>
		private SemaphoreSlim requestSemaphore = new SemaphoreSlim(5000);

		public OnvifConnection(IHttpClientFactory httpClientFactory)
		{
			HttpClientFactory = httpClientFactory;
		}

		private IHttpClientFactory HttpClientFactory { get; }

		public void Init()
		{
		}

		public void Start()
		{
		}

		public void Close()
		{
		}

		public async Task<OnvifRequestResult> PerformRequestAsync(string endpoint, string payload, string requestId, TimeSpan timeout)
		{
			var result = new OnvifRequestResult();

			try
			{
				var client = HttpClientFactory.CreateClient("OnvifHttpClient");
				// The timeout is set on every call. When it expires, HttpClient throws an
				// OperationCanceledException, which the handler below reports as result.Timeout.
				client.Timeout = timeout;

				Log.Debug($"Performing request to {endpoint} with ID {requestId}");

				var content = new StringContent(payload, Encoding.UTF8, "application/soap+xml");

				// The slot is released in the finally block, so a send that throws cannot keep a
				// slot held.
				await requestSemaphore.WaitAsync().ConfigureAwait(false);

				HttpResponseMessage response;
				try
				{
					response = await client.PostAsync(endpoint, content).ConfigureAwait(false);
				}
				finally
				{
					requestSemaphore.Release();
				}

				var responseStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);

				// A non-success status is only logged here and the body is still parsed, so a SOAP
				// Fault returned with an error status can still be read.
				if (!response.IsSuccessStatusCode)
				{
					Log.Error($"Request to {endpoint} with ID {requestId} failed with status code {response.StatusCode}");
				}

				var xml = await System.Xml.Linq.XDocument.LoadAsync(responseStream, System.Xml.Linq.LoadOptions.None, CancellationToken.None).ConfigureAwait(false);
				// Namespaces are stripped so that the bare names Envelope, Body, Fault and Reason
				// can match.
				xml.RemoveAllNamespaces();
				var envelope = xml.Element("Envelope")?.Element("Body");

				// A missing or empty Body returns with Success and ProtocolError both false and no
				// ResponseBody.
				if (envelope == null || !envelope.HasElements)
				{
					Log.Error($"Response from {endpoint} for request ID {requestId} does not contain a message body");

					return result;
				}

				result.ResponseBody = envelope;

				var fault = envelope.Element("Fault");
				// A fault returns before Success and ProtocolError are set, so a fault sent with
				// status 500 leaves ProtocolError false. FaultReason takes the first child element
				// of Reason.
				if (fault != null)
				{
					Log.Error($"Request to {endpoint} with ID {requestId} faulted: {fault}");

					result.FaultReason = fault.Element("Reason")?.FirstElement()?.Value;

					return result;
				}

				result.Success = response.IsSuccessStatusCode;
				// Worked cases: 200 gives Success true; 503 and 401 give Success false with
				// ProtocolError true; 404 gives both false.
				if ((int)response.StatusCode >= 500 || response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
				{
					result.ProtocolError = true;
				}
			}
			catch (OperationCanceledException)
			{
				Log.Warn($"Request to {endpoint} with ID {requestId} timed out");
				result.Timeout = true;
			}
			catch (Exception ex)
			{
				Log.Error($"Exception when performing request to {endpoint} with ID {requestId}", ex);
			}

			return result;
		}

		public async Task<OnvifRequestResult> PerformFileUploadAsync(string endpoint, System.IO.Stream dataStream, TimeSpan timeout, OnvifSettings settings)
		{
			var result = new OnvifRequestResult();

			try
			{
				var client = HttpClientFactory.CreateClient("OnvifHttpClient");
				client.Timeout = timeout;

				Log.Debug($"Performing file upload request to {endpoint}");

				// The whole stream is buffered into a byte array so that ContentLength can be set
				// exactly.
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
					request.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
					request.Content.Headers.ContentLength = data.Length;

					// Unlike PerformRequestAsync, the upload passes the device's ApiKey and
					// ApiSecret to SendWithDigestAuthAsync.
					response = await client.SendWithDigestAuthAsync(
						settings.ApiKey,
						settings.ApiSecret, 
						request);	
				}
				finally
				{
					requestSemaphore.Release();
				}

				if (!response.IsSuccessStatusCode)
				{
					Log.Error($"File upload request to {endpoint} failed with status code {response.StatusCode}");
					// Status 415 maps to the unsupported-file reason; every other failure status
					// gets the generic one.
					result.FaultReason = response.StatusCode == System.Net.HttpStatusCode.UnsupportedMediaType ? "Device does not support this file" : "Error occured on device when processing this file";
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

		public void AddListener(IMessageHandler listener, string eventName = null, Func<IListenerManager, EventArgs, Task> callback = null, int listenerPriorityForEvent = 0)
		{
		}

		public void RemoveListener(IMessageHandler listener, string eventName = null)
		{
		}
	}
}
