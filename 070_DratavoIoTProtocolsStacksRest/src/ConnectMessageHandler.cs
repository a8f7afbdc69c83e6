/*
 * Turns messages from the protocol adapter into calls against REST APIs, with replies sent back as
 * Input messages. ProcessConnectMessages first handles the protocol-level ids: initialization,
 * health check, and certificate deploy, activate and cancel. Any other id needs the API's
 * definitions, which are looked up in AdapterState. Registration, unregistration, discovery,
 * new-device search and generic actions are then run through ExecuteRequest. ExecuteRequest builds
 * the URL, headers and payload through a ContentTypeContext, sends them with HttpClient or
 * HttpWebRequest, and the same context parses the reply. Per-instance settings are kept in
 * AdapterState, keyed by API id and API IP address, and StoreSettings persists them after
 * registrations, token updates and discoveries. Token fetches are serialized by a static semaphore
 * shared by every handler instance.
 */
using log4net;
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.Common.DataTypes;
using Dratavo.IoT.Common.HealthCheck;
using Dratavo.IoT.Protocols.Stacks.Rest.Locator;
using Dratavo.IoT.Protocols.Stacks.Rest.Utilities;
using Dratavo.IoT.Protocols.Utilities.Messages;
using Dratavo.IoT.Protocols.Utilities.PACommon;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

namespace Dratavo.IoT.Protocols.Stacks.Rest
{
	/// <summary>
	/// Class for handling connect messages sent via the Protocol Adapter
	/// </summary>
	public class ConnectMessageHandler : RestHandler
	{
		/// <summary>
		/// Message ids are matched with string.Equals or switch, both ordinal and case-sensitive,
		/// so "registerapi" does not match RegisterMessageId.
		/// </summary>
		protected const string IntializeProtocolMessageId = @"InitializeProtocol";
		protected const string RegisterMessageId = @"RegisterAPI";
		protected const string UnRegisterMessageId = @"UnregisterAPI";
		protected const string DiscoverDevsMessageId = @"DiscoverDevices";
		protected const string SearchNewDevsMessageId = @"SearchNewDevices";
		protected const string ApiRegisteredMessageId = @"ApiRegistered";
		protected const string NewDevicesMessageId = @"NewDevices";
		protected const string PACustomAlertMessageId = @"PACustomAlert";
		protected const string GetHealthState = @"GetHealthState";
		protected const string HealthState = @"HealthState";

		/// <summary>
		/// These three ids are dispatched before any API definition lookup, so certificate handling
		/// works even when no definitions are loaded.
		/// </summary>
		protected const string DeployCert = @"DeployCertificate";
		protected const string ActivateCert = @"ActivateCertificate";
		protected const string CancelActivateCert = @"CancelCertificateActivation";

		/// <summary>
		/// ProcessConnectMessages compares a definition's SuccessResponseMessageId with
		/// SuccessMessageId to decide whether to reply with a plain Success or with a message named
		/// by the definition.
		/// </summary>
		public const string SuccessMessageId = @"Success";
		public const string ErrorMessageId = @"Error";

		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Static with a count of one, so across all handler instances only one GetApiToken call at
		/// a time can check or refresh a token.
		/// </summary>
		private static SemaphoreSlim tokenSemaphoreSlim = new SemaphoreSlim(1, 1);
		/// <summary>
		/// Keeps the delegate last attached to MsCertActivationTimer.Elapsed so the next activation
		/// request can detach it first; without this, each request would add another handler and
		/// all of them would run when the timer fires.
		/// </summary>
		private ElapsedEventHandler certActivationHandler;

		/// <summary>
		/// Raw response text plus an error flag. ExecuteRequest returns null instead when there is
		/// no usable response: missing credentials, no response, HTTP 401, or an empty failure
		/// body.
		/// </summary>
		internal class TResult
		{
			internal string Result { get; set; }
			internal bool IsError { get; set; }
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="pObject">State object specifying adapter instance variables information.</param>
		/// <param name="client">HTTP client for requests/responses</param>
		public ConnectMessageHandler(StateObject pObject, HttpClient client)
		{
			// Both dependencies are required; a null argument throws ArgumentNullException before
			// the client's headers are changed.
			AdapterState = pObject ?? throw new ArgumentNullException(nameof(pObject));
			Client = client ?? throw new ArgumentNullException(nameof(client));

			// add body formatters (e.g. JSON, XML) and content types to Accept header
			Client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
		}

		public override void Init()
		{
			// Fills the adapter's identity fields before the stored API settings are reloaded.
			AdapterState.IpAddress = NetworkHelper.GetLocalIpAddresses();
			AdapterState.StartupTime = DateTimeOffset.UtcNow;
			AdapterState.Manufacturer = @"DRATAVO RIL";
			AdapterState.Type = @"Generic REST API";
			AdapterState.Version = @"1.0";
			LoadStoredData();
		}

		public override void Start()
		{
			// nothing
		}

		/// <summary>
		/// Searches for subscription events and handles their execution.
		/// </summary>
		/// <param name="context">ContectType data.</param>
		/// <param name="apidefs">Rest device API defitions</param>
		/// <param name="settings">Device IP address information</param>
		/// <param name="definitionNames">Comma separated service event definition names.</param>
		/// <returns></returns>
		internal async Task ProcessSubscribeServiceMessages(ContentTypeContext context, RestAPI apidefs, Settings settings, string definitionNames)
		{
			// Null or blank means the API defines no service subscriptions, so nothing is sent.
			if (string.IsNullOrWhiteSpace(definitionNames))
			{
				return;
			}

			// Empty and whitespace-only entries are dropped, so "a, ,b " yields the two names "a"
			// and "b".
			var definitions = definitionNames.Split(',').Select(x => x.Trim()).Where(x => !string.IsNullOrWhiteSpace(x)).ToArray();

			foreach (var definition in definitions)
			{
				// Subscriptions run one after another. Each one logs its own failure and never
				// throws, so one failed definition does not stop the others.
				await ProcessSubscribeServiceMessage(context, apidefs, settings, definition).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Searches for subscription events and handles their execution.
		/// </summary>
		/// <param name="context">ContectType data.</param>
		/// <param name="apidefs">Rest device API defitions</param>
		/// <param name="settings">Device IP address information</param>
		/// <param name="definitionName">Service event definitions</param>
		/// <returns></returns>
		protected async Task ProcessSubscribeServiceMessage(ContentTypeContext context, RestAPI apidefs, Settings settings, string definitionName)
		{
			// Service definitions are looked up by API id and definition name; a name with no
			// definition is skipped with only a debug log.
			var msgDefs = AdapterState.GetMsgDefinitions(apidefs.Id, definitionName);
			if (msgDefs == null)
			{
				Log.Debug($@"No service definition found, but service def name {definitionName} is specified.");
				return;
			}

			// Without a callback URL there is nothing to put into the subscription request, so the
			// subscription is skipped.
			if (string.IsNullOrEmpty(WhrHandler.CallbackUrl))
			{
				Log.Debug(@"Callback URL is null or empty.");
				return;
			}

			// A fresh GUID is used per subscription. The same token is given to the request
			// templates through svcData and later to WhrHandler.Subscribe.
			ServiceMessageParserDataObject svcData = new ServiceMessageParserDataObject
			{
				AccessToken = Guid.NewGuid().ToString(),
				CallbackUrl = WhrHandler.CallbackUrl
			};
			// The templates and the parser can read fields from both the service data and the
			// instance settings.
			var objects = new List<IParserDataObject>
			{
				svcData,
				settings
			};

			try
			{
				var resp = await ExecuteRequest(context, apidefs, settings, msgDefs, objects).ConfigureAwait(false);
				// A null response, empty text or an error flag all end the subscription before
				// WhrHandler is told about it.
				if (string.IsNullOrEmpty(resp?.Result) || resp.IsError)
				{
					Log.Error($@"Error response {resp} for a service message {msgDefs.Name}");
					return;
				};

				// Parsing only confirms that the device accepted the request; the settings and
				// device outputs are discarded.
				var parseResult = context.Parse(resp.Result, msgDefs, objects, out _, out _);
				if (parseResult.IsError)
				{
					Log.Error($@"Error response {parseResult.ErrorMsg} for a service message {msgDefs.Name}");
					return;
				}

				// The subscriber is recorded with WhrHandler only after the device has accepted
				// the subscription request.
				if (WhrHandler.Subscribe(settings.SubscriberId, apidefs.Id, settings.ApiIpAddress, svcData.AccessToken))
				{
					Log.Info($@"Subscription into WHR success for subscriber {settings.SubscriberId}");
				}
				else
				{
					Log.Error($@"Subscription info WHR failed for subscriber {settings.SubscriberId}");
				}
			}
			catch (Exception e)
			{
				// Exceptions are logged and not rethrown, so a failed subscription never fails the
				// registration that triggered it.
				Log.Error($@"Service Message Processing of {msgDefs.Name} for IP address {settings.ApiIpAddress} failed.", e);
			}
		}
		#region Private methods

		/// <summary>
		/// Error message.
		/// </summary>
		/// <param name="msg">Input message.</param>
		/// <returns>Error.</returns>
		protected override Input Error(string msg)
		{
			// Every error reply is logged at Info level, and its text is carried as the message
			// resource.
			Log.Info(@"Error msg " + msg);
			Input resp = new Input(ErrorMessageId);
			resp.SetResource(msg);
			return resp;
		}

		/// <summary>
		/// Loads definition file and header file, if exists, from stored data and adds to the
		/// generic dictionary.
		/// </summary>
		protected override void LoadStoredData()
		{
			// If nothing is loaded or no API settings are stored, AdapterState.Storage keeps
			// whatever it held before.
			var storage = new RestStore();
			var data = storage.Load();
			if (data == null || !data.ApiSettings.Any())
			{
				Log.Warn(@"No data loaded from RestStore");
				return;
			}

			AdapterState.Storage = data;

			foreach (var item in data.ApiSettings.Keys)
			{
				Log.Info($@"API {item} is initialized");
			}

			Log.Debug(@"REST PA initialization from stored file complete");
		}

		/// <summary>
		/// Processes the initialize message from the adapter.
		/// </summary>
		/// <param name="msg">Input msg.</param>
		/// <returns>Input object.</returns>
		protected Input ProcessInitializeMsg(Input msg)
		{
			var paramError = string.Empty;
			try
			{
				// The resource is expected to be a FileType whose Content is a base64-encoded,
				// serialized RestAPI definition.
				var fileType = msg.GetResource()?.ToObject<FileType>();
				if (fileType != null)
				{
					var defs = SerializationHelper.Deserialize(Convert.FromBase64String(fileType.Content), typeof(RestAPI)) as RestAPI;
					// Definitions are added under the Id inside the deserialized file, not under
					// msg.ApiId; the success text only quotes msg.ApiId.
					if (defs != null && AdapterState.AddApiDefs(defs.Id, defs))
					{
						return Success(fileType.Name + @" defs for API " + msg.ApiId + @" loaded successfully.");
					}
				}
			}
			catch (Exception ex)
			{
				paramError = ex.Message;
			}
			// Reached when the resource is missing, deserialization gives no RestAPI, AddApiDefs
			// returns false, or an exception occurs (bad base64, for example). Only in the last
			// case is a reason appended.
			return Error(@"Defs for for API " + msg.ApiId + @" failed to load. " + paramError);
		}

		/// <summary>
		/// Process messages as  a REST protocol adapter
		/// </summary>
		/// <param name="msg">Input msg.</param>
		/// <returns>Input response.</returns>
		protected override async Task<Input> ProcessConnectMessages(Input msg)
		{
			// Protocol-level messages are handled first because they need no API definitions.
			if (msg.MessageId.Equals(IntializeProtocolMessageId))
			{
				return ProcessInitializeMsg(msg);
			}

			if (msg.MessageId.Equals(GetHealthState))
			{
				return await ProcessHealthCheck(msg).ConfigureAwait(false);
			}

			if(msg.MessageId.Equals(DeployCert))
			{
				return ProcessCertDeploy(msg);
			}

			if (msg.MessageId.Equals(ActivateCert))
			{
				return ProcessCertActivate(msg);
			}

			if (msg.MessageId.Equals(CancelActivateCert))
			{
				return ProcessCancelCertActivation(msg);
			}

			Settings settings = null;
			// Every message below this point needs API definitions for msg.ApiId; unknown APIs are
			// rejected.
			var apidefs = AdapterState.GetApiDefinitions(msg.ApiId);
			if (apidefs == null)
			{
				return Error($@"API definitions for protocol id {msg.ApiId} not found.");
			}

			// This may be null here; the switch below either replaces it or rejects the message.
			var messageDef = AdapterState.GetMsgDefinitions(msg.ApiId, msg.MessageId);
			var context = new ContentTypeContext();
			// The check is case-sensitive: "application/xml" selects the XML parser, while
			// "application/json" or "XML" selects JSON.
			context.SetParsingStrategy(
				!apidefs.DefinitionsContentType.Contains(@"xml") ? (RestDataParser)new JsonDataParser() : new XmlDataParser());

			switch (msg.MessageId)
			{
				case RegisterMessageId:
					// If the API defines a ProcessR message, registration falls through to the
					// generic request path under that message's name. Otherwise the settings from
					// the "Settings" token are checked by ValidateRegistration.
					messageDef = apidefs.GetMessageDef(RequestProcessingFlag.ProcessR);
					if (messageDef == null)
					{
						var s = msg.GetToken(@"Settings")?.ToObject<Settings>();
						settings = s;
						var res = await ValidateRegistration(msg, apidefs, s, context).ConfigureAwait(false);
						if (!res)
						{
							return Error(@"Registration failed.");
						}
						// Settings are persisted only after validation succeeds, because
						// ValidateRegistration is what adds them to AdapterState.
						StoreSettings();
						// The reply's instance id is the API IP address, the same key that
						// GetSettings and TryRemoveSettings use for this instance later.
						return Success(@"Register data stored.")
							   .Let(x => x.ApiInstanceId = settings?.ApiIpAddress);
					}
					else
					{
						// The message id is renamed before msg is passed to the request templates,
						// so they see the API's own name for this message.
						msg.MessageId = messageDef.Name; // actual name of this message in the API of this stack
					}
					break;

				case UnRegisterMessageId:
					Input resp;
					// Removal is persisted only when it succeeds, but the reply echoes the
					// instance id in both cases so the caller can match it.
					if (AdapterState.TryRemoveSettings(msg.ApiId, msg.ApiInstanceId))
					{
						StoreSettings();
						resp = Success($"API instance {msg.ApiId}:{msg.ApiInstanceId} removed.");
					}
					else
					{
						resp = Error($"Failed to remove API instance {msg.ApiId}:{msg.ApiInstanceId}.");
					}
					resp.ApiInstanceId = msg.ApiInstanceId;
					return resp;

				case DiscoverDevsMessageId:
					bool atLeastOneDeviceDiscovered = false;
					// Each pass asks GetMessageDef for a ProcessD definition starting at index
					// def, stores the returned index back into def and increments it. The loop
					// ends when no definition is returned.
					for (int def = 0; def != -1; def++)
					{
						def = apidefs.GetMessageDef(RequestProcessingFlag.ProcessD, ref messageDef, def);
						if (messageDef == null)
						{
							break;
						}
						var discovered = await ProcessDiscoverDevicesMsg(msg, messageDef, apidefs, context).ConfigureAwait(false);
						// Results are OR-ed, so the reply is Success if any discovery definition
						// found devices on any instance.
						atLeastOneDeviceDiscovered |= discovered;
					}
					return atLeastOneDeviceDiscovered ? Success("Successfully discovered new devices") : Error($"No devices found for the API {apidefs.Description}.");

#pragma warning disable CS0612 // Type or member is obsolete // expected to fallback to set behavior only in ambiguous cases
				case SearchNewDevsMessageId:
					messageDef = apidefs.GetMessageDef(RequestProcessingFlag.ProcessS);
					if (messageDef == null)
					{
						// Starts the search in the background and replies at once. Its outcome is
						// reported later through TEConnectionHandler as ApiRegistered or
						// PACustomAlert messages.
						_ = Task.Run(() => TryFindRegisterNewDeviceApiInstances(msg, apidefs, context).ConfigureAwait(false));
						return Success("Search for new devices started...");
					}
					else
					{
						msg.MessageId = messageDef.Name;
						// With a ProcessS definition the search request is sent to the registered
						// instances and awaited before replying.
						return await ProcessSearchNewDevicesMsg(msg, messageDef, apidefs, context);
					}
#pragma warning restore CS0612 // Type or member is obsolete

				default:
					// An unknown id with no definition is rejected here. A definition flagged
					// ProcessU is also rejected here, with a not-supported error naming the
					// device.
					if (messageDef == null)
					{
						return Error($@"Unknown message {msg.MessageId}");
					}
					else if (messageDef.RequestProcessing == RequestProcessingFlag.ProcessU)
					{
						return Error($@"Action {msg.MessageId} is not supported by device {msg.DeviceId} of type {msg.DeviceType}");
					}
					break; // continue
			}

			// check settings first, to make sure they exist
			if (messageDef.RequestProcessing != RequestProcessingFlag.ProcessR &&
				!AdapterState.IsInitialized(msg.ApiId, msg.ApiInstanceId))
			{
				return Error($@"Protocol stack is not initialized: for instance {msg.ApiInstanceId} of API {msg.ApiId}");
			}

			// Registration starts from empty Settings because the instance does not exist yet.
			// Other messages use the stored settings, or empty ones if none are found.
			if (messageDef.RequestProcessing != RequestProcessingFlag.ProcessR)
			{
				settings = AdapterState.GetSettings(msg.ApiId, msg.ApiInstanceId) ?? new Settings();
			}
			else
			{
				settings = new Settings();
			}

			// Both the incoming message and the instance settings supply values to the URL, header
			// and payload templates.
			var objList = new List<IParserDataObject> { msg, settings };
			var result = await ExecuteRequest(context, apidefs, settings, messageDef, objList).ConfigureAwait(false);
			if (result == null)
			{
				return Error(@"No response from the API.");
			}

			// An empty body counts as no response unless the definition reports status through the
			// HTTP status (StatusFlag).
			if (string.IsNullOrEmpty(result.Result) && messageDef.Response.ResponseStatusType != ResponseStatusType.StatusFlag)
			{
				return Error(@"No response from the API.");
			}

			// For StatusFlag without a Success parser input, a non-error result is returned
			// without parsing. The text is the reason phrase from ExecuteRequest, or "Success" if
			// empty. With a Success parser input, processing continues to Parse.
			if (messageDef.Response.ResponseStatusType == ResponseStatusType.StatusFlag)
			{
				if (string.IsNullOrEmpty(messageDef.Response.ParserInput?.Success) && !result.IsError)
				{
					if (string.IsNullOrEmpty(result.Result))
					{
						result.Result = SuccessMessageId;
					}
					return Success(result.Result);
				}

				if (result.IsError)
				{
					return Error(result.Result);
				}
			}

			// Parse may produce new settings (used for registration) and discovered devices (not
			// used on this path).
			var parseStatus = context.Parse(result.Result, messageDef, objList, out var newSettings, out List<DiscoveredDevice> newDevices);
			if (parseStatus.IsError)
			{
				return Error(parseStatus.ErrorMsg ?? "");
			}

			switch (messageDef.RequestProcessing)
			{
				case RequestProcessingFlag.ProcessU:
				case RequestProcessingFlag.ProcessS:
					// When the definition's success id is the generic Success, the parsed text is
					// returned as is. Otherwise a message with the definition's id is built, with
					// the result turned into a JSON token.
					if (messageDef.SuccessResponseMessageId == SuccessMessageId)
					{
						return Success(parseStatus.Result);
					}

					var input = new Input(messageDef.SuccessResponseMessageId);
					input.SetResource(context.GetJsonToken(parseStatus.Result));
					return input;

				case RequestProcessingFlag.ProcessR:
					{
						// The instance is added under the address that the parser returned, and
						// that address becomes the reply's instance id. Subscriptions run before
						// the settings are persisted.
						AdapterState.TryAddSettings(msg.ApiId, newSettings);
						msg.ApiInstanceId = newSettings.ApiIpAddress;
						await ProcessSubscribeServiceMessages(context, apidefs, newSettings, messageDef.ServiceMessageDefinitionName).ConfigureAwait(false);
						StoreSettings();
						return Success(parseStatus.Result);
					}

				case RequestProcessingFlag.ProcessA:
					StoreSettings();
					// Returns null, so the caller gets no reply object; only the settings are
					// persisted.
					return null;

				default:
					return Error($@"Not supported msg {msg}");
			}
		}

		private Input ProcessCancelCertActivation(Input msg)
		{
			var paramError = string.Empty;
			try
			{
				var info = msg.GetResource().ToObject<CertificateActivationCancellationInfo>();
				// Only MessageService activations can be canceled. A stopped timer means no
				// activation is pending, so the cancel is rejected.
				if (info.Component == ComponentType.MessageService)
				{
					var timer = MsCertActivationTimer;
					if (!timer.Enabled)
					{
						return Error(@"Cancel Activate failed, no switchover detected.");
					}

					// Stopping the timer before it elapses prevents the activation. The handler
					// stays attached until the next activation request replaces it.
					timer.Stop();
					var s = $"Certificate {info.Thumbprint} activation canceled.";
					Log.Info(s);
					return Success(s);
				}

				return Error($"Invalid destination component {info.Component}, ignored");
			}
			catch (Exception ex)
			{
				paramError = ex.Message;
			}
			return Error($"Cert activation cancellation failed {paramError}");
		}

		private Input ProcessCertActivate(Input msg)
		{
			var paramError = string.Empty;
			try
			{
				var info = msg.GetResource().ToObject<CertificateActivationCancellationInfo>();
				// A zero or negative wait is rejected before any certificate is loaded.
				if (info.TimeoutInMs <= 0)
				{
					return Error($"Invalid wait time for cert {info.Thumbprint}, ignored");
				}

				if (info.Component == ComponentType.MessageService)
				{
					// The leaf and root certificates are loaded from the store under the
					// MessageService component name, keyed by the thumbprints that
					// ProcessCertDeploy saved them with.
					var certData = new CertificateStore(ComponentType.MessageService.ToString(), info.Thumbprint).Load();
					var rootCertData = new CertificateStore(ComponentType.MessageService.ToString(), info.RootCertificateThumbprint).Load();

					var cert = new X509Certificate2(certData.Certificate.ContentFromBase64ToBytes(), certData.Password, X509KeyStorageFlags.Exportable);
					// X509Certificate2.Thumbprint is upper-case hex and the comparison is exact,
					// so a thumbprint sent in lower case reports the certificate as not found.
					if (cert.Thumbprint != info.Thumbprint)
					{
						return Error($"Cert {info.Thumbprint} is not found.");
					}

					var rootCert = new X509Certificate2(rootCertData.Certificate.ContentFromBase64ToBytes(), rootCertData.Password, X509KeyStorageFlags.Exportable);
					if (rootCertData.Thumbprint != info.RootCertificateThumbprint)
					{
						return Error($"Root cert {info.Thumbprint} is not found.");
					}

					var timer = MsCertActivationTimer;
					// For example, a 30000 ms timeout sets an interval of 30005 ms.
					timer.Interval = info.TimeoutInMs + 5;
					// Removing a null handler is a no-op, so the first activation request is fine.
					// Later requests replace the previous pending activation instead of adding to
					// it.
					timer.Elapsed -= certActivationHandler;
					// The closure captures the loaded certificates, their passwords and the target
					// connection, so activation uses exactly what was checked here.
					certActivationHandler = (sender, e) => CertActivationElapsedMethod(sender, e, cert, certData.Password, rootCert, rootCertData.Password, info.ComponentConnectedTo);
					timer.Elapsed += certActivationHandler;
					timer.Start();// start activation

					var s = $"Certificate {info.Thumbprint} ready to activate in {info.TimeoutInMs} ms.";
					Log.Info(s);
					return Success(s);
				}

				return Error(string.Format("Invalid destination component {0}, ignored", info.Component));
			}
			catch (Exception ex)
			{
				paramError = ex.Message;
			}
			return Error(@"Cert activation failed " + paramError);
		}

		private Input ProcessCertDeploy(Input msg)
		{
			var paramError = string.Empty;
			try
			{
				var info = msg.GetResource().ToObject<CertificateInfo>();
				// The certificate data is checked with its password and thumbprint before it is
				// routed to any component.
				if (!CertificateUtilities.IsValidCertificateData(info.Certificate.ContentFromBase64ToBytes(), info.Password, info.Thumbprint))
				{
					return Error($"Invalid certificate {info.Thumbprint}, ignored");
				}

				switch (info.Component)
				{
					case ComponentType.WebHook:
						// WebHook certificates are handed to WhrHandler with the transaction and
						// API ids. No immediate reply is produced.
						var whrCertData = new WhrCertificateData
						{
							CertInfo = info,
							TransactionId = msg.TransactionId,
							ApiId = msg.ApiId
						};

						Log.Debug($"Sending cert {info.Thumbprint} to WHR");
						WhrHandler.DeployCertificate(whrCertData);
						break;

					case ComponentType.MessageService:
						// Saved under its thumbprint so that ProcessCertActivate can load it
						// later.
						var store = new CertificateStore(ComponentType.MessageService.ToString(), info.Thumbprint);
						store.Save(info);
						var s = $"Certificate {info.Thumbprint} deployed.";
						Log.Info(s);
						return Success(s);

					default:
						return Error(string.Format("Invalid destination component {0}, ignored", info.Component));
				}
				// Only the WebHook branch gets here, so the caller receives no reply object.
				return null;
			}
			catch (Exception ex)
			{
				paramError = ex.Message;
			}
			return Error(@"Cert deployment failed " + paramError);
		}

		/// <summary>
		/// Process health check
		/// </summary>
		private async Task<Input> ProcessHealthCheck(Input msg)
		{
			// Collects one HealthCheckState per component, keyed by component id, and returns them
			// all as one JSON object.
			var state = new ConcurrentDictionary<string, HealthCheckState>();
			var certList = AdapterState?.GetCertificateList();

			//REST PA state
			var healthState = new HealthCheckState
			{
				Status = false,
				ComponentType = ComponentType.MessageService,
				ComponentId = AdapterState.InstanceId,
				Name = null,
				ErrorMessage = "No definitions found",
				Address = AdapterState.IpAddress,
				CertificateList = certList
			};

			// The adapter reports healthy only while at least one definition is loaded; memory
			// usage is reported only in that case.
			if (AdapterState.Definitions?.Count > 0)
			{
				healthState.Status = true;
				healthState.ErrorMessage = null;
				healthState.MemoryUsageInMb = HealthCheckState.GetMemoryUsageInMb();
			}

			state[AdapterState.InstanceId] = healthState;

			// With a WhrHandler, PerformWHRHealthCheck adds its own entries to the same
			// dictionary. Otherwise a placeholder unhealthy entry is added under the key
			// "WebHook-" plus the WHR address.
			if (WhrHandler != null)
			{
				await WhrHealthCheck.PerformWHRHealthCheck(AdapterState, WhrHandler.CallbackUrl, state).ConfigureAwait(false);
			}
			else
			{
				var whrState = new HealthCheckState
				{
					Status = false,
					ComponentType = ComponentType.WebHook,
					ComponentId = string.Format("{0}-{1}", ComponentType.WebHook, AdapterState.WhrAddress),
					Name = null,
					ErrorMessage = "Not available",
					Address = AdapterState.WhrAddress
				};

				state[string.Format("{0}-{1}", ComponentType.WebHook, AdapterState.WhrAddress)] = whrState;
			}
			var resource = Newtonsoft.Json.Linq.JObject.FromObject(state);
			// The transaction id is echoed so the requester can match the HealthState reply to its
			// GetHealthState request.
			return new Input(HealthState) { TransactionId = msg.TransactionId }.Let(x => x.SetResource(resource));
		}

		/// <summary>
		/// Returns success message.
		/// </summary>
		/// <param name="msg">Input msg.</param>
		/// <returns>Input msg.</returns>
		protected override Input Success(string msg)
		{
			// The success text is carried as the message resource, the same way Error does it.
			Input resp = new Input(SuccessMessageId);
			resp.SetResource(msg);
			return resp;
		}

		private async Task<bool> ProcessDiscoverDevicesMsg(Input msg, ReqRespDefinition msgDefs, RestAPI apiDefs, Utilities.ContentTypeContext context)
		{
			// At least one registered instance is needed. If msg.ApiInstanceId matches one, only
			// that instance is queried; otherwise every instance of the API is queried.
			var settingsList = AdapterState.GetSettings(msg.ApiId);
			if (settingsList == null || !settingsList.Any())
			{
				Log.Error(@"No settings found for API " + msg.ApiId);
				return false;
			}

			var settings = AdapterState.GetSettings(msg.ApiId, msg.ApiInstanceId);
			if (settings == null)
			{
				Log.Warn(@"No API instance ID found for action " + msg.MessageId + @"; discovering on all instances...");
			}
			else
			{
				settingsList = new List<Settings> { settings };
			}

			var atLeastOneDeviceDiscovered = false;

			foreach (var sett in settingsList)
			{
				// The success flag from GetDiscoveredDevices is not used; only a null device list
				// makes this instance be skipped.
				var (result, discovered) = await GetDiscoveredDevices(msg, apiDefs, msgDefs, sett, context).ConfigureAwait(false);
				if (discovered == null)
				{
					Log.Warn(@"Can't obtain devices for settings object targeted at " + sett.ApiIpAddress);
					continue;
				}

				var devs = new List<DiscoveredDevice>();
				foreach (var dev in discovered)
				{
					// Devices without an id are dropped. An instance still counts as discovered
					// even if all of its devices were dropped and the list sent is empty.
					if (string.IsNullOrWhiteSpace(dev.Id))
					{
						Log.Error(@"Device of type " + dev.Type + @" has an invalid device ID");
						continue;
					}

					devs.Add(dev);
				}

				atLeastOneDeviceDiscovered = true;

				// Each instance gets its own NewDevices message with a fresh transaction id and
				// its address as the instance id. Null properties are left out of the JSON.
				var reply = new Input(NewDevicesMessageId)
				{
					TransactionId = TransactionHelper.GetTransactionId(),
					ApiId = msg.ApiId,
					ApiInstanceId = sett.ApiIpAddress,
				};

				reply.SetNewDevices(Newtonsoft.Json.Linq.JArray.FromObject(devs, new Newtonsoft.Json.JsonSerializer()
				{
					NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore
				}));
				await TEConnectionHandler.ProcessMessage(reply.Serialize()).ConfigureAwait(false);
			}

			if (!atLeastOneDeviceDiscovered)
			{
				return false;
			}

			// Settings are persisted only when some instance answered, since token updates during
			// these requests may have changed them.
			StoreSettings();
			return true;
		}

		private async Task<Input> ProcessSearchNewDevicesMsg(Input msg, ReqRespDefinition msgDefs, RestAPI apiDefs, Utilities.ContentTypeContext context)
		{
			var settingsList = AdapterState.GetSettings(msg.ApiId);
			if (settingsList == null || !settingsList.Any())
			{
				return Error(@"No registered protocol instances found for the API " + apiDefs.Description);
			}

			var settings = AdapterState.GetSettings(msg.ApiId, msg.ApiInstanceId);
			if (settings == null)
			{
				Log.Warn(@"No API instance ID found for action " + msg.MessageId + @"; searching on all instances...");
			}
			else
			{
				settingsList = new List<Settings> { settings };
			}

			// Requests to all selected instances run in parallel. For example, if one of three
			// instances answers without error, the whole search reports success.
			List<Task<TResult>> tasks = new List<Task<TResult>>();
			foreach (var set in settingsList)
			{
				var objList = new List<IParserDataObject> { msg, set };
				tasks.Add(ExecuteRequest(context, apiDefs, set, msgDefs, objList));
			}

			var results = await Task.WhenAll(tasks.ToArray()).ConfigureAwait(false);
			var success = results.FirstOrDefault(result => result?.IsError == false);
			if (success == null)
				return Error(@"Search for new devices failed for all registered protocol instances");
			return Success(@"Search for new devices completed successfully");
		}

		/// <summary>
		/// NA needs nothing. ApiKey only checks that a key and secret are present, with no request.
		/// A static token is used as it is, or fetched once if missing. The request-token types
		/// always go through GetApiToken, which reuses a token that is not about to expire. Any
		/// unlisted type returns false.
		/// </summary>
		private async Task<bool> CheckDeviceCredentials(RestAPI apidefs, Settings settings, ContentTypeContext context)
		{
			switch (apidefs.AuthorizationType)
			{
				case AuthorizationType.NA:
					return true;

				case AuthorizationType.ApiKey:
					if (!string.IsNullOrEmpty(settings?.ApiKey) && !string.IsNullOrEmpty(settings.ApiSecret))
					{
						return true;
					}
					break;

				case AuthorizationType.ClientCredentialStaticToken:
					if (!string.IsNullOrEmpty(settings?.Token))
					{
						return true;
					}
					if (await GetApiToken(apidefs, settings, context).ConfigureAwait(false) != null)
					{
						return true;
					}
					Log.Error(@"Can't obtain an api token");
					break;

				case AuthorizationType.Basic:
				case AuthorizationType.ClientCredentialRequestToken:
				case AuthorizationType.UserPasswordRequestToken:
				case AuthorizationType.OAuth2UserPasswordDynamicToken:
					if (await GetApiToken(apidefs, settings, context).ConfigureAwait(false) != null)
					{
						return true;
					}
					Log.Error(@"Can't obtain an api token");
					break;
			}
			return false;
		}

		private async Task TryFindRegisterNewDeviceApiInstances(Input msg, RestAPI apiDefs, Utilities.ContentTypeContext context)
		{
			List<string> instanceAddresses = null;
			// Only Device and HubSwitch APIs can be located on the network.
			if (apiDefs.ApiType != ApiType.Device && apiDefs.ApiType != ApiType.HubSwitch)
			{
				Log.Debug(@"Only device or hub type of of thing can be found");
				return;
			}

			// Two API ids use their own locators with fixed timing arguments, and their results
			// are also recorded in DiscoveredApiAddresses. Other APIs are located by the "Macs" or
			// "Tags" tokens, and no search runs if both are blank.
			if (msg.ApiId == HUE)
			{
				instanceAddresses = await Locator.Locator.LocateHuePhillipsBridgesAsync(TimeSpan.FromSeconds(5)).ConfigureAwait(false);
				if (instanceAddresses != null && instanceAddresses.Any())
				{
					AdapterState.DiscoveredApiAddresses[HUE] = instanceAddresses;
				}
			}
			else if (msg.ApiId == SATO)
			{
				instanceAddresses = Locator.Locator.LocateSatoPrinters(5000, 10_000);
				if (instanceAddresses != null && instanceAddresses.Any())
				{
					AdapterState.DiscoveredApiAddresses[SATO] = instanceAddresses;
				}
			}
			else
			{
				var macs = msg.GetToken("Macs")?.ToString();
				var tags = msg.GetToken("Tags")?.ToString();
				if (!string.IsNullOrWhiteSpace(macs) || !string.IsNullOrWhiteSpace(tags))
				{
					instanceAddresses = Locator.Locator.LocateNamedDevices(macs, tags, 5000);
				}
			}

			// Any non-null list, even an empty one, takes the registration path. Only a null list
			// produces the NotFound alert.
			if (instanceAddresses != null)
			{
				Log.Info($@"Found new API instances {instanceAddresses} for a protocol {msg.ApiId}");
				await PerformApiRegistration(instanceAddresses, msg, apiDefs, context).ConfigureAwait(false);
			}
			else
			{
				var alert = new Input(PACustomAlertMessageId)
				{
					TransactionId = TransactionHelper.GetTransactionId(),
					ApiId = msg.ApiId,
				};
				alert.SetToken(@"ErrorCode", PAErrorCode.NotFound.ToString());
				alert.SetResource($@"No new API instances found for a protocol {msg.ApiId}");
				await TEConnectionHandler.ProcessMessage(alert.Serialize()).ConfigureAwait(false);
				Log.Info($@"No new API instances found for a protocol {msg.ApiId}");
			}
		}

		private async Task PerformApiRegistration(List<string> addresses, Input msg, RestAPI apiDefs, Utilities.ContentTypeContext context)
		{
			// The "Settings" token supplies the credentials template; without it no address can be
			// registered.
			var sett = msg.GetToken(@"Settings")?.ToObject<Settings>();
			if (sett == null)
			{
				Log.Error(@"Warning: no credentials information is found, new API instances registration will not be performed for protocol " + msg.ApiId);
				return;
			}

			foreach (var addr in addresses)
			{
				// Each address gets a shallow copy with its own ApiIpAddress, so the credential
				// values are shared but each instance is keyed by its own address.
				var currSett = sett.CreateShallowCopy();
				currSett.ApiIpAddress = addr;
				var regResult = await ValidateRegistration(msg, apiDefs, currSett, context).ConfigureAwait(false);
				// A failed address is reported with an ApiError alert and the loop moves on to the
				// remaining addresses.
				if (!regResult)
				{
					var alert = new Input(PACustomAlertMessageId)
					{
						TransactionId = TransactionHelper.GetTransactionId(),
						ApiId = msg.ApiId,
					};
					alert.SetToken(@"ErrorCode", PAErrorCode.ApiError.ToString());
					alert.SetResource($@"Registration failed for an API instance at {addr}");
					await TEConnectionHandler.ProcessMessage(alert.Serialize()).ConfigureAwait(false);
					Log.Error($@"Registration failed for an API instance at {addr}");
					continue;
				}

				// Settings are persisted after each successful address, so earlier registrations
				// are kept even if a later one fails.
				StoreSettings();
				var reply = new Input(ApiRegisteredMessageId)
				{
					TransactionId = TransactionHelper.GetTransactionId(),
					ApiId = msg.ApiId,
					ApiInstanceId = addr
				};
				await TEConnectionHandler.ProcessMessage(reply.Serialize()).ConfigureAwait(false);
				Log.Info($@"Registration success for an API instance at {addr}");
			}
		}

		private async Task<string> GetApiToken(RestAPI apidefs, Settings settings, ContentTypeContext context)
		{
			// Returns null without taking the semaphore when there are no settings.
			if (settings == null)
			{
				return null;
			}

			await tokenSemaphoreSlim.WaitAsync();
			try
			{
				// A missing token on a non-Basic API triggers the initial token request.
				if (settings.Token == null && apidefs.AuthorizationType != AuthorizationType.Basic)
				{
					return await GetAuthorizationToken(apidefs, settings, context, RequestProcessingFlag.RefreshInitialToken).ConfigureAwait(false);
				}

				// Seconds until expiry, negative once expired. A token expiring in 10 s is reused;
				// one expiring in 3 s is refreshed.
				var timeout = (settings.ExpirationTime - DateTimeOffset.UtcNow).TotalSeconds;
				if (settings.Token != null && timeout > 5)
				{
					return settings.Token;
				}

				// Also reached for Basic APIs with no token, which use the RefreshToken
				// definition.
				return await GetAuthorizationToken(apidefs, settings, context, RequestProcessingFlag.RefreshToken).ConfigureAwait(false);
			}
			finally
			{
				tokenSemaphoreSlim.Release();
			}
		}

		/// <summary>
		/// Authorize and get the auth token if api uses authorization protocols (e.g. OAuth2, Basic)
		/// </summary>
		/// <param name="apidefs"></param>
		/// <param name="settings"></param>
		/// <returns></returns>
		private async Task<string> GetAuthorizationToken(
			RestAPI apidefs,
			IParserDataObject settings,
			ContentTypeContext context,
			RequestProcessingFlag flag)
		{
			// The token request is the definition flagged with the given phase; if the API has
			// none, no token is fetched.
			var msgDefs = apidefs.GetMessageDef(flag);
			if (msgDefs == null)
			{
				return null;
			}

			HttpResponseMessage resp = null;

			var objList = new List<IParserDataObject> { settings };
			// Only HttpClient-type definitions are sent here. Other types leave resp null and end
			// in the error log and a null result.
			if (msgDefs.RequestType == RequestType.HttpClient)
			{
				resp = await SendHttpClientRequest(msgDefs, objList, context).ConfigureAwait(false);
			}

			Settings changedSettings = null;
			List<DiscoveredDevice> discoveredNewDevices = null;
			if (resp != null && resp.IsSuccessStatusCode)
			{
				var result = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
				var ret = context.Parse(result, msgDefs, objList, out changedSettings, out discoveredNewDevices);
				// Changed settings are merged by API id and address: a new instance is added, and
				// an existing one gets only its token, refresh token and expiry replaced.
				if (changedSettings != null)
				{
					var sett = AdapterState.GetSettings(apidefs.Id, changedSettings.ApiIpAddress);
					if (sett == null)
					{
						AdapterState.TryAddSettings(apidefs.Id, changedSettings);
					}
					else
					{
						sett.Token = changedSettings.Token;
						sett.RefreshToken = changedSettings.RefreshToken;
						sett.ExpirationTime = changedSettings.ExpirationTime;
					}
				}

				// The parsed result is the token. Settings are persisted only on a clean parse,
				// although the merge above has already happened.
				if (!ret.IsError)
				{
					StoreSettings();
					return ret.Result;
				}
			}

			Log.Error(@"Request resulted in error " + resp?.ReasonPhrase);
			return null;
		}

		private async Task<TResult> ExecuteRequest(ContentTypeContext context, RestAPI apidefs, Settings settings, ReqRespDefinition msgDefs, List<IParserDataObject> objList)
		{
			HttpResponseMessage response = null;

			//process flag R/D are used to end request processing
			if (msgDefs.RequestProcessing == RequestProcessingFlag.ProcessR || msgDefs.RequestProcessing == RequestProcessingFlag.ProcessD)
			{
				if (!await CheckDeviceCredentials(apidefs, settings, context).ConfigureAwait(false))
				{
					Log.Error(@"Can't apply credentials for msg " + msgDefs.Name);
					return null;
				}
			}

#pragma warning disable CS0612 // Type or member is obsolete // expected to fallback to set behavior only in ambiguous cases
			var isSearchNewDevicesMsg = msgDefs.RequestProcessing == RequestProcessingFlag.ProcessS;
#pragma warning restore CS0612 // Type or member is obsolete
			if (isSearchNewDevicesMsg)
			{
				Log.Debug($@"Search for new devices on protocol instance {settings.ApiIpAddress} started");
			}

			// The request type picks the transport. With neither type, response stays null and the
			// method returns null.
			if (msgDefs.RequestType == RequestType.HttpClient)
			{
				response = await SendHttpClientRequest(msgDefs, objList, context).ConfigureAwait(false);
			}

			if (msgDefs.RequestType == RequestType.WebRequest)
			{
				response = SendWebRequestRequest(msgDefs, objList, context);
			}

			string result = null;
			if (isSearchNewDevicesMsg)
			{
				Log.Debug($@"Processing result from search for new devices on protocol instance {settings.ApiIpAddress}...");
			}

			if (response == null)
			{
				Log.Debug(@"Request failed. No response");
				return null;
			}

			if (response.Content != null)
			{
				if (response.IsSuccessStatusCode)
				{
					// Binary media types, for example "image/png" or "application/octet-stream",
					// are returned as base64 text.
					var mediaType = response.Content?.Headers?.ContentType?.MediaType;
					if (!string.IsNullOrEmpty(mediaType) && (mediaType.Contains("image") || mediaType.Contains("octet-stream")))
					{
						var bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
						result = Convert.ToBase64String(bytes);
					}
					else if (msgDefs.Response.ResponseStatusType == ResponseStatusType.StatusFlag
						&& string.IsNullOrEmpty(msgDefs.Response.ParserInput?.Success))
					{
						// For StatusFlag without a Success parser input the body is not read; the
						// reason phrase (for example "OK") is the result.
						result = response.ReasonPhrase;
					}
					else
					{
						result = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
						Log.Debug(@"API Response: " + result);
					}

					if(isSearchNewDevicesMsg)
						Log.Debug($@"Search for new devices on protocol instance {settings.ApiIpAddress} successful");

					return new TResult { Result = result, IsError = false };
				}

				// The failure body is read on a best-effort basis; read errors are logged and
				// result stays null.
				try
				{
					if (msgDefs.Response.ResponseStatusType == ResponseStatusType.StatusFlag)
					{
						result = response.ReasonPhrase;
					}
					else
					{
						result = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
						Log.Debug(@"API Response: " + result);
					}
				}
				catch (Exception ex)
				{
					Log.Error(@"Ignored exception " + ex.Message);
				}

				// A 401 clears the token, so the next GetApiToken call on a non-Basic API requests
				// a new initial token. Returning null makes the caller treat it as no response.
				if (response.StatusCode == HttpStatusCode.Unauthorized)
				{
					if (settings != null)
					{
						settings.Token = null;
					}
					Log.Error(@"Request resulted in error " + response.ReasonPhrase);
					return null;
				}

				// Other failures with text come back as errors; failures with no text fall through
				// to the final null.
				if (!string.IsNullOrEmpty(result))
				{
					if (isSearchNewDevicesMsg)
					{
						Log.Debug($@"Search for new devices on protocol instance {settings.ApiIpAddress} failed: {result}");
					}
					return new TResult { Result = result, IsError = true };
				}
			}
			else
			{
				// Without content, only StatusFlag definitions have a result (the reason phrase),
				// and the status code decides whether it is an error.
				if (msgDefs.Response.ResponseStatusType == ResponseStatusType.StatusFlag)
				{
					result = response.ReasonPhrase;
				}

				if (!string.IsNullOrEmpty(result))
				{
					if (response.IsSuccessStatusCode)
					{
						if (isSearchNewDevicesMsg)
						{
							Log.Debug($@"Search for new devices on protocol instance {settings.ApiIpAddress} successful");
						}
						return new TResult { Result = result, IsError = false };
					}

					if (isSearchNewDevicesMsg)
					{
						Log.Debug($@"Search for new devices on protocol instance {settings.ApiIpAddress} failed: {result}");
					}
					return new TResult { Result = result, IsError = true };
				}
			}

			Log.Debug(@"Request failed. No response");
			return null;
		}

		private async Task<HttpResponseMessage> SendHttpClientRequest(
			ReqRespDefinition msgDefs, List<IParserDataObject> objects, ContentTypeContext context)
		{
			// Template failures produce a synthetic 400 response with a reason phrase rather than
			// an exception.
			string url = context.GetUrl(objects, msgDefs);
			if (string.IsNullOrEmpty(url))
			{
				Log.Error(@"URl is empty");
				return new HttpResponseMessage(HttpStatusCode.BadRequest) { ReasonPhrase = @"Bad URL." };
			}

			StringContent content = null;

			if (!string.IsNullOrEmpty(msgDefs.PayloadTemplate))
			{
				var payload = context.GetPayload(objects, msgDefs);
				if (!string.IsNullOrEmpty(payload))
				{
					content = new StringContent(payload);
					// PayloadContentType must be a valid media type, or MediaTypeHeaderValue.Parse
					// throws FormatException.
					content.Headers.ContentType = MediaTypeHeaderValue.Parse(msgDefs.PayloadContentType);
					Log.Debug(@"Request payload: " + payload);
				}
			}

			// StringContent definitions require a payload; other input types may be sent without a
			// body.
			if (msgDefs.InputType == InputType.StringContent && content == null)
			{
				Log.Error(@"No payload found");
				return new HttpResponseMessage(HttpStatusCode.BadRequest) { ReasonPhrase = @"No payload" };
			}

			var message = new HttpRequestMessage { RequestUri = new Uri(url) };

			var headers = context.GetHeaders(objects, msgDefs);
			if (headers != null && headers.Any())
			{
				foreach (var header in headers)
				{
					// Both the header name and value must be present. One incomplete header aborts
					// the whole request.
					if (!string.IsNullOrEmpty(header.Item1)
						&& !string.IsNullOrEmpty(header.Item2))
					{
						message.Headers.Add(header.Item1, header.Item2);
					}
					else
					{
						Log.Error($@"no key or value for setting the request header parameters in {header}");
						return new HttpResponseMessage(HttpStatusCode.BadRequest) { ReasonPhrase = @"Bad header" };
					}
				}
			}

			// The verb must match exactly in upper case. Only PUT and POST carry the body, and an
			// unknown verb returns null, which ExecuteRequest treats as no response.
			switch (msgDefs.Verb)
			{
				case "GET":
					message.Method = HttpMethod.Get;
					break;

				case "PUT":
					message.Method = HttpMethod.Put;
					message.Content = content;
					break;

				case "POST":
					message.Method = HttpMethod.Post;
					message.Content = content;
					break;

				case "DELETE":
					message.Method = HttpMethod.Delete;
					break;

				default:
					Log.Error(@"Can't process verb " + msgDefs.Verb);
					return null;
			}

			// Transport exceptions from SendAsync are not caught here and reach the caller.
			return await Client.SendAsync(message).ConfigureAwait(false);
		}

		/// <summary>
		/// Sends one file as a multipart/form-data POST. The payload must be JSON with
		/// multipartfileupload.filename and multipartfileupload.content, the latter in base64.
		/// </summary>
		private HttpResponseMessage SendWebRequestRequest(
			ReqRespDefinition msgDefs, List<IParserDataObject> objects, ContentTypeContext context)
		{
			string url = context.GetUrl(objects, msgDefs);
			if (string.IsNullOrEmpty(url))
			{
				Log.Error(@"URl is empty");
				return new HttpResponseMessage(HttpStatusCode.BadRequest) { ReasonPhrase = @"Bad URL." };
			}

			var request = (HttpWebRequest)WebRequest.Create(url);

			var headers = context.GetHeaders(objects, msgDefs);
			if (headers != null && headers.Any())
			{
				foreach (var header in headers)
				{
					if (!string.IsNullOrEmpty(header.Item1)
							&& !string.IsNullOrEmpty(header.Item2))
					{
						request.Headers.Add(header.Item1, header.Item2);
					}
					else
					{
						Log.Error($@"no key or value for setting the request header parameters in {header}");
						return new HttpResponseMessage(HttpStatusCode.BadRequest) { ReasonPhrase = @"Bad header" };
					}
				}
			}

			string payload = null;
			if (!string.IsNullOrEmpty(msgDefs.PayloadTemplate))
			{
				payload = context.GetPayload(objects, msgDefs);
			}

			if (string.IsNullOrEmpty(payload))
			{
				Log.Error(@"No payload found");
				return new HttpResponseMessage(HttpStatusCode.BadRequest) { ReasonPhrase = @"No payload" };
			}

			string deviceBase64 = null;
			string fileName = null;
			try
			{
				dynamic jObj = Newtonsoft.Json.Linq.JObject.Parse(payload);
				fileName = (string)jObj.multipartfileupload.filename;
				deviceBase64 = (string)jObj.multipartfileupload.content;
			}
			catch (Exception e)
			{
				Log.Debug($"No proper payload found {e.Message}");
			}
			if (string.IsNullOrEmpty(deviceBase64) || string.IsNullOrEmpty(fileName))
			{
				Log.Error(@"Invalid message");
				return new HttpResponseMessage(HttpStatusCode.BadRequest) { ReasonPhrase = @"No payload." };
			}

			var stream = new MemoryStream(Convert.FromBase64String(deviceBase64));
			// The boundary is a run of dashes followed by the lower-case hex of the current UTC
			// ticks, so it changes with each request.
			var boundary = @"---------------------------" + DateTimeOffset.UtcNow.Ticks.ToString("x", System.Globalization.NumberFormatInfo.InvariantInfo);

			request.ContentType = @"multipart/form-data; boundary=" + boundary;
			request.Method = @"POST";

			// Body delimiters are "--" plus the boundary from the header, and the closing
			// delimiter adds a trailing "--" (RFC 2046).
			boundary = @"--" + boundary;
			using (var requestStream = request.GetRequestStream())
			{
				// Write the values
				var buffer = Encoding.ASCII.GetBytes(boundary + Environment.NewLine);
				requestStream.Write(buffer, 0, buffer.Length);
				// The part header is UTF-8 so that non-ASCII file names are kept; the delimiters
				// are plain ASCII.
				buffer = Encoding.UTF8.GetBytes($@"Content-Disposition: form-data; name=""file""; filename=""{fileName}""" + Environment.NewLine);
				requestStream.Write(buffer, 0, buffer.Length);
				buffer = Encoding.ASCII.GetBytes(@"Content-Type: application/octet-stream" +  Environment.NewLine + Environment.NewLine);
				requestStream.Write(buffer, 0, buffer.Length);
				stream.CopyTo(requestStream);
				buffer = Encoding.ASCII.GetBytes(Environment.NewLine);
				requestStream.Write(buffer, 0, buffer.Length);
				var boundaryBuffer = Encoding.ASCII.GetBytes(boundary + @"--");
				requestStream.Write(boundaryBuffer, 0, boundaryBuffer.Length);
			}

			var message = new HttpResponseMessage();
			// HttpWebRequest.GetResponse throws WebException for error statuses, so only
			// successful responses get here. The body is always labelled application/json,
			// whatever the server sent.
			using (var httpResponse = (HttpWebResponse)request.GetResponse())
			{
				message.StatusCode = httpResponse.StatusCode;
				using (var streamReader = new StreamReader(httpResponse.GetResponseStream() ?? throw new InvalidOperationException()))
				{
					var res = streamReader.ReadToEnd();
					message.Content = new StringContent(res, Encoding.UTF8, "application/json");
				}
			}

			return message;
		}

		private void StoreSettings()
		{
			// Each call saves the whole AdapterState.Storage through a new RestStore, not just the
			// instance that changed.
			var storage = new RestStore();
			storage.Save(AdapterState.Storage);
		}

		private async Task<bool> ValidateRegistration(Input msg, RestAPI apidefs, Settings settings, Utilities.ContentTypeContext context)
		{
			// Registration counts as valid when the ProcessR request gets a non-error response
			// that parses. Only then are the settings added and subscriptions attempted, and
			// subscription failures do not change the result.
			var msgDefs = apidefs.GetMessageDef(RequestProcessingFlag.ProcessR);
			var (result, _) = await GetDiscoveredDevices(msg, apidefs, msgDefs, settings, context).ConfigureAwait(false);
			if (result)
			{
				AdapterState.TryAddSettings(apidefs.Id, settings);
				await ProcessSubscribeServiceMessages(context, apidefs, settings, msgDefs.ServiceMessageDefinitionName).ConfigureAwait(false);
				return true;
			}
			return false;
		}

		private async Task<(bool, List<DiscoveredDevice>)> GetDiscoveredDevices(Input msg, RestAPI apidefs, ReqRespDefinition msgDefs, Settings settings, ContentTypeContext context)
		{
			// Returns whether the request and parse succeeded, plus the parsed devices. The list
			// may be null even on success.
			try
			{
				var objects = new List<IParserDataObject> { msg, settings };
				var resp = await ExecuteRequest(context, apidefs, settings, msgDefs, objects).ConfigureAwait(false);
				if (string.IsNullOrEmpty(resp?.Result) || resp.IsError)
				{
					return (false, null);
				}
				var parseResult = context.Parse(resp.Result, msgDefs, objects, out var _, out var discoveredNewDevices);
				if (!parseResult.IsError)
				{
					if (discoveredNewDevices != null)
					{
						return (true, discoveredNewDevices);
					}

					return (true, null);
				}

				Log.Error(@"Discover device error " + parseResult.ErrorMsg);
			}
			catch (Exception ex)
			{
				// Exceptions are logged at Info level and reported as (false, null), so callers
				// never see them.
				Log.Info($@"Discover device in API {msg.ApiId} for IP address {settings.ApiIpAddress} failed. " + ex.Message);
			}
			return (false, null);
		}

		#endregion
	}
}
