/*
 * Carries out device-side REST work: registering and discovering batches of API instances, sending
 * one device action over HTTP, and turning the HTTP result into an InputNG reply or error.
 * RegisterAndDiscoverBatch registers instances concurrently, discovers only those newly
 * registered, and writes the devices it finds to the new-device channel.
 * ProcessDeviceActionRequestAndHandleResponseAsync takes a rate-limit lease when the API defines
 * rate limiting, runs the request, and passes the raw response to HandleDeviceActionResponseAsync.
 * That method maps status, parser output and the processing flag to a reply, and starts background
 * file downloads where needed. The remaining helpers build success and disconnected messages,
 * announce registered APIs, and start the certificate-deployment state machine.
 */
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.RateLimiting;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.Common.JsonXmlUtilities;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Stacks.Base;
using Dratavo.Connect.Protocols.Stacks.Base.Communication;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using static Dratavo.Connect.Protocols.Stacks.Base.RestCustomStateMachines;
using Dratavo.Connect.Protocols.Stacks.Base.Statistics;
using Dratavo.Connect.Protocols.Stacks.Rest.Utilities;
using Dratavo.Connect.Protocols.Stacks.Rest.Webhook;
using Dratavo.Connect.Protocols.Utilities;
using Dratavo.Connect.Protocols.Utilities.Messages;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using Dratavo.Connect.Protocols.Utilities.PACommon.Connections;
using Dratavo.Connect.Protocols.Utilities.PACommon.PayloadParser;

namespace Dratavo.Connect.Protocols.Stacks.Rest;

/// <summary>
/// Handles REST API calls to external services via HTTP.
/// </summary>
/// <remarks>This class manages communication between device management systems
/// and external REST services by processing incoming
/// <see cref="Dratavo.Connect.Protocols.Stacks.Base.ParserObjects.InputNG"/> messages,
/// executing HTTP requests  according to API definitions, and returning structured
/// responses.
/// <para>
/// It supports device registration, discovery, and management operations, including
/// polling  mechanisms for long-running device actions. The handler enforces rate limiting, device and
/// API validation, and error handling as defined in the  corresponding API
/// configuration.
/// </para>
/// <para>
/// Instances of this class are typically created and managed by higher-level protocol
/// stack components  responsible for device and API orchestration.
/// </para>
/// </remarks>
public partial class RestMessageHandler : BaseMessageHandler<RestAPI, ReqRespDefinition>, IMessageHandler<WebhookAsyncResponseData>,
   IMessageHandler<PresenceRegistrationMsg>, IPicMessagesSender
{
   /// <summary>
   /// Returns how many instances were registered and then discovered, plus the addresses that
   /// failed either step. Example: three settings, two register, one of those already has
   /// DiscoveredDevices and the other discovers fine, giving (1, [the failed registration's
   /// address]). The instance that already had devices counts as neither success nor failure.
   /// </summary>
   private async Task<(int SuccessCount, IEnumerable<string> FailureApiInstanceIDs)> RegisterAndDiscoverBatch(IEnumerable<RestSettings> batch, RestAPI apiDefinitions,
      InputNG msg)
   {
      var successCount = 0;

      // Registrations run concurrently, and each settings object stays paired with its own
      // outcome, so failures can later be mapped back to an address.
      var regResults = (await Task.WhenAll(batch.Select(async s => (s, okReg: await PerformApiRegistration(msg, apiDefinitions, s))))).ToArray();
      var failedRegs = regResults.Where(r => !r.okReg).Select(r => r.s.ApiIpAddress);
      // If the request can no longer be handled after registration, discovery is skipped and the
      // count of successful registrations is returned instead.
      if (!CanHandleRequest(msg))
      {
         return (regResults.Count(x => x.okReg), failedRegs);
      }

      // Only instances with no DiscoveredDevices yet are discovered; already populated ones are
      // left untouched.
      var newlyRegistered = regResults.Where(r => r.okReg && r.s.DiscoveredDevices == null).Select(r => r.s).ToList();

      // Without a discover definition, every address in the batch is reported as failed with a
      // count of zero, including instances that registered successfully.
      if (!apiDefinitions.TryGetMessageDef(RequestProcessingFlag.DiscoverDevices, out var discoverDef))
      {
         Log.Error($"Failed to discover because couldn't find discover message definition for {apiDefinitions.Id}");
         return (0, batch.Select(x=>x.ApiIpAddress));
      }

      // Discovery calls for the newly registered instances also run concurrently.
      var discResults = (await Task.WhenAll(newlyRegistered.Select(async s =>
      {
         var (ok, discoverDevices) = await ValidateRegistrationWithDiscoverDevicesDefinitionAsync(msg, apiDefinitions, discoverDef, s);
         return (s, ok, discoverDevices);
      }))).ToArray();

      var failedDiscs = discResults.Where(d => !d.ok).Select(d => d.s.ApiIpAddress);

      foreach (var ok in discResults.Where(d => d.ok))
      {
         // The count is per API instance, not per device found.
         successCount++;
         // A successful discovery is expected to carry a device list, hence the null-forgiving
         // operator.
         foreach (var device in ok.discoverDevices!)
         {
             // ??= fills only missing identifiers, so values set by the discovery parser are kept.
             device.ApiId ??= msg.ApiId;
             device.ApiInstanceAddress ??= ok.s.ApiIpAddress;
             // Devices are written one at a time in discovery order.
             await RestStateObject.Instance.NewDeviceHelper.WriteDeviceToChannelAsync(device);
         }
      }
      // Union removes duplicate addresses between the registration and discovery failure lists.
      return (successCount, failedRegs.Union(failedDiscs));
   }

   /// <summary>
   /// Any exception, including one from lease acquisition, becomes an Error reply instead of
   /// propagating. The lease, when taken, is held across both the HTTP call and response handling
   /// and is released in finally.
   /// </summary>
   private async Task<InputNG> ProcessDeviceActionRequestAndHandleResponseAsync(InputNG msg, RestSettings settings,
      RestAPI apiDefinitions, ReqRespDefinition messageDefinition)
   {
      RateLimitLease rateLimitLease = null;
      try
      {
         var objList = new List<BaseParserObject> { msg, settings };
         if (apiDefinitions.RateLimitingOptions != null)
         {
            // One permit is requested per call, keyed by API id and API instance id.
            rateLimitLease = await RestStateObject.Instance.RateLimitingModule.
               AcquireLeaseAsync(msg.ApiId, msg.ApiInstanceId, 1).ConfigureAwait(false);
            // A null lease and a lease that was refused are both treated the same way.
            if (rateLimitLease == null || !rateLimitLease.IsAcquired)
            {
               return Error("Failed to acquire rate limiting lease", true);
            }
         }

         var httpResponse =
            await HttpConnection.ExecuteRequestAsync(apiDefinitions, settings, messageDefinition, objList).ConfigureAwait(false);
         // Metrics start after the HTTP call returns, so they time response processing only.
         var metrics = new PAtoMSMessageMetrics();
         metrics.SignalResponseOrAlertMessageProcessingStart();
         var result =
            await HandleDeviceActionResponseAsync(httpResponse, msg, settings, apiDefinitions, messageDefinition).ConfigureAwait(false);
         // Subscription requests yield a null result, so no metrics are transferred for them.
         if (result != null)
         {
            metrics.TransferStopwatchTo(result.PAtoMSMessageMetrics);
         }
         return result;
      }
      catch (Exception ex)
      {
         return Error("Exception when handling device action", ex);
      }
      finally
      {
            // Disposing the lease returns the permit to the limiter.
            rateLimitLease?.Dispose();
      }
   }

   /// <summary>
   /// Checks run in this order: missing response, empty body, the literal "Unauthorized" result,
   /// the raw-data shortcut, parsing, parser disconnect and error flags, and finally dispatch by
   /// processing flag.
   /// </summary>
   private async Task<InputNG> HandleDeviceActionResponseAsync(TResult response, InputNG msg, RestSettings settings, RestAPI apiDefinitions,
      ReqRespDefinition messageDefinition)
   {
      try
      {
         var connectionStatusEvent = ConnectionStatusEvent.None;
         // With no response, the connection status stays None, unlike the empty-body case below.
         if (response == null)
         {
            return Error("No response from the API", "APIServerError", connectionStatusEvent);
         }

         // An empty body counts as an internal disconnect only when the definition expects more
         // than raw response data.
         if (string.IsNullOrEmpty(response.Result) &&
             messageDefinition.Response.ResponseStatusType != ResponseStatusType.OnlyResponseData)
         {
            connectionStatusEvent = ConnectionStatusEvent.DisconnectedInternal;
            return Error("No response from the API", "APIServerError", connectionStatusEvent);
         }

         if (response.Result == "Unauthorized")
         {
            connectionStatusEvent = ConnectionStatusEvent.DisconnectedInternal;
            return Error(response.Result, "Unauthorized", connectionStatusEvent);
         }

         // For raw-data definitions with no success parser input, a non-error response is returned
         // as is, and an empty body becomes "Success". With a success parser input set, a
         // non-error response falls through to parsing.
         if (messageDefinition.Response.ResponseStatusType == ResponseStatusType.OnlyResponseData)
         {
            if (string.IsNullOrEmpty(messageDefinition.Response.ParserInput?.Success) && !response.IsError)
            {
               if (string.IsNullOrEmpty(response.Result))
               {
                  response.Result = "Success";
               }

               return Success(response.Result);
            }

            if (response.IsError)
            {
               // Server errors mark an internal disconnect and transport timeouts an external one;
               // any other error is returned without a connection event.
               if (response.IsServerError)
               {
                  connectionStatusEvent = ConnectionStatusEvent.DisconnectedInternal;
                  return Error(response.Result, "APIServerError", connectionStatusEvent);
               }

               if (response.IsTransportTimeout)
               {
                  return Error(response.Result, ConnectionStatusEvent.DisconnectedExternal, false);
               }

               return Error(response.Result, false);
            }
         }

         // The success message is created before parsing and placed in the parser's object list,
         // so the parser can fill its fields.
         var rmsgForSuccess = new InputNG(messageDefinition.SuccessResponseMessageId);
         var resultObjList = new List<BaseParserObject> { settings, rmsgForSuccess };
         var parserResult = RestDataParser.Parse(response.Result, messageDefinition, resultObjList, out var discoveredDevices);

         // Null means the parser made no connection judgement. True sends the disconnected notice
         // at once, before the error check, so it goes out even when an error reply follows.
         if (parserResult.IsDeviceDisconnected is not null)
         {
            if (parserResult.IsDeviceDisconnected == true)
            {
               connectionStatusEvent = ConnectionStatusEvent.DisconnectedMessage;
               SendDisconnectedMessage(msg, parserResult.Result, connectionStatusEvent);
            }
            else
            {
               connectionStatusEvent = ConnectionStatusEvent.ConnectedMessage;
            }
         }

         // On a parser error, only a server error or a transport timeout overrides the connection
         // event; otherwise the event set from the parser's disconnect flag is kept.
         if (parserResult.IsError)
         {
            if (response.IsServerError)
            {
               connectionStatusEvent = ConnectionStatusEvent.DisconnectedInternal;
            }
            else if (response.IsTransportTimeout)
            {
               connectionStatusEvent = ConnectionStatusEvent.DisconnectedExternal;
            }

            return Error(parserResult.ErrorMsg, "Error", connectionStatusEvent);
         }

         switch (messageDefinition.RequestProcessing)
         {
            case RequestProcessingFlag.SubscribeForDeviceEvents:
               // Subscriptions produce no reply, and the caller skips metrics for a null result.
               return null; // no response
            case RequestProcessingFlag.DeviceAction:
            case RequestProcessingFlag.DeviceDataTunnel:
            case RequestProcessingFlag.Regular:
               rmsgForSuccess = BuildSuccessMessage(rmsgForSuccess, apiDefinitions, messageDefinition, parserResult, connectionStatusEvent);
               return rmsgForSuccess;
            case RequestProcessingFlag.DownloadFileFromDevice:
               rmsgForSuccess = BuildSuccessMessage(rmsgForSuccess, apiDefinitions, messageDefinition, parserResult,
                  connectionStatusEvent);
               // For downloads, the parsed result is taken to be the file URL.
               var url = parserResult.Result!.ToString();
               // The download is not awaited, so the success reply returns at once. The downloaded
               // result is disposed after sending, even if sending throws.
               _ = Task.Run(async () =>
               {
                  var ct = fileFromDeviceDownloader.GetCancellationToken();
                  var result = await fileFromDeviceDownloader.DownloadAsync(url, settings,
                     apiDefinitions.AuthorizationType, messageDefinition, ct);
                  try
                  {
                     await SendFileToMsAsync(result, messageDefinition, msg, ct);
                  }
                  finally
                  {
                     if (result != null)
                     {
                        await result.DisposeAsync();
                     }
                  }
               });
               return rmsgForSuccess;
            case RequestProcessingFlag.DeviceActionCustomPolicyCertificateDeploy:
            case RequestProcessingFlag.AndroidPolicyDeployment:
            case RequestProcessingFlag.DeployAppAndRouteApps:
            case RequestProcessingFlag.CreateDeployGroupAndDeployAppViaApkUrl:
            case RequestProcessingFlag.DeployAppAndCreatePrestageGroup:
            case RequestProcessingFlag.DeployAppAndCreateConnectorConfiguration:
               rmsgForSuccess = BuildSuccessMessage(rmsgForSuccess, apiDefinitions, messageDefinition, parserResult,
                  connectionStatusEvent);
               return rmsgForSuccess;
            default:
               // Flags not listed here produce an error reply naming the message.
               return Error($"Unsupported device action message {msg}", false);
         }
      }
      catch (Exception ex)
      {
         return Error("Exception when handling device action response", ex);
      }
   }

   /// <summary>
   /// The connection event is recalculated from the API type. When the success id is exactly
   /// "Success", the parsed result is stored as a JSON string of its text; otherwise the node
   /// itself becomes the Resource.
   /// </summary>
   private InputNG BuildSuccessMessage(InputNG rmsgForSuccess, RestAPI apiDefinitions, ReqRespDefinition messageDefinition,
      ResponseState state, ConnectionStatusEvent connectionStatusEvent)
   {
      connectionStatusEvent = CalculateSuccessConnectionStatusEvent(apiDefinitions.ApiType, connectionStatusEvent);
      rmsgForSuccess.Resource = messageDefinition.SuccessResponseMessageId == "Success"
         ? (JsonNode)state.Result?.ToString()
         : state.Result;
      rmsgForSuccess.ConnectionStatusEvent = connectionStatusEvent;
      return rmsgForSuccess;
   }

   /// <summary>
   /// Null-conditional access means a null msg passes nulls for every field instead of throwing.
   /// </summary>
   private void SendDisconnectedMessage(InputNG msg, JsonNode result, ConnectionStatusEvent connectionStatusEvent)
   {
      SendDisconnectedMessage(msg?.Connection, msg?.DeviceId, msg?.DeviceType, msg?.ApiId, msg?.ApiInstanceId,
         connectionStatusEvent, result);
   }

   /// <summary>
   /// Builds a "Disconnected" message with a fresh transaction id. Failures are logged and not
   /// rethrown, so the caller's response handling continues.
   /// </summary>
   private void SendDisconnectedMessage(IConnectionInfo connection, string deviceId, string deviceType, string apiId,
      string apiInstanceId, ConnectionStatusEvent connectionStatusEvent, JsonNode result)
   {
      try
      {
         Log.Info($"Sending disconnected message for device {deviceId}");
         var resMsg = new InputNG("Disconnected", connection, connectionStatusEvent)
         {
            TransactionId = TransactionHelper.GetTransactionId(),
            DeviceId = deviceId,
            DeviceType = deviceType,
            ApiId = apiId,
            ApiInstanceId = apiInstanceId,
            Resource = result
         };
         SendToServerConnectionHandler(resMsg, this);
      }
      catch (Exception ex)
      {
         Log.Error($"Exception when sending disconnected message for device {deviceId}", ex);
      }
   }

   private void SendApiRegisteredMessageToTE(string apiId, string apiInstanceId, RestSettings settings)
   {
      // The settings and their WhrSubscriberInfo are serialized into the message resource with the
      // handler's serializer options.
      var resource = JsonSerializer.SerializeToNode(new RestRegisterAPISettings(settings, settings.WhrSubscriberInfo),
         JsonSerializerOptions);
      base.SendApiRegisteredMessageToTE(apiId, apiInstanceId, resource);
   }

   /// <summary>
   /// Device ids travel as one string in the DeviceId field and are sent as a response tied to the
   /// original message.
   /// </summary>
   private void SendApiRegisteredMessageToPS(InputNG msg, string deviceIdsString)
   {
      var resmsg = new InputNG("ApiRegistered", msg.Connection)
      {
         ApiId = msg.ApiId,
         ApiInstanceId = msg.ApiInstanceId,
         TransactionId = TransactionHelper.GetTransactionId(),
         DeviceId = deviceIdsString,
      };
      SendResponseToServerConnectionHandler(resmsg, msg, this);
   }

   /// <summary>
   /// The device is reserved in the orchestrator first, which rejects a second deployment already
   /// in progress for the same device. Then a state machine starting at FetchingCurrentList is
   /// attached with msg.Resource as its data, the first step runs, and only then is the started
   /// reply sent.
   /// </summary>
   private async Task ProcessCustomDeployCertificateAsync(InputNG msg, RestSettings settings, ReqRespDefinition messageDefinition)
   {
      StateMachine<EpsonCertificateState, EpsonCertificateCommand, JsonNode> sm = null;
      try
      {
         var lr = messageDefinition.Response?.LongRunningResponse;
         // Deployment depends on the long-running response definition; its absence throws and is
         // reported through the catch below.
         if (lr == null)
         {
            throw new InvalidOperationException($"Cannot start because Long Running Response is not defined for '{messageDefinition.Name}'");
         }

         // The orchestrator timeout is derived from the transaction's expiry time.
         if (!CustomCertificateDeployOrchestrator.TryAddById(msg.DeviceId, msg.DeviceType, msg.OperationId, msg.ApiId, settings,
                RestStateObject.Instance.CalculateTransactionTransportTimeout(msg.UnixTransactionExpiryTime)))
         {
            await SendErrAsync($"Certificate Deployment for the device {msg.DeviceId} is already in progress", msg);
            return;
         }

         sm = new StateMachine<EpsonCertificateState, EpsonCertificateCommand, JsonNode>(
            EpsonCertificateReplaceTransitions, lr, EpsonCertificateState.FetchingCurrentList);
         sm.SetData(msg.Resource);
         // If the state machine cannot be attached, the reservation is removed so the device is
         // not left marked as busy.
         if (!CustomCertificateDeployOrchestrator.TrySetStateMachine(msg.DeviceId, sm))
         {
            CustomCertificateDeployOrchestrator.TryRemoveById(msg.DeviceId);
            await SendErrAsync($"Cannot set certificate deploy state machine for device {msg.DeviceId}", msg);
            return;
         }

         // The first step runs before the "started" acknowledgement, so an exception here yields
         // only an error reply.
         await CustomCertificateDeployOrchestrator.MoveNextAsync(msg.DeviceId, msg.OperationId, lr.SuccessId);
         await SendOkAsync("Certificate deployment started", msg);
      }
      catch (Exception ex)
      {
         var msgString = "Exception when handling certificate deployment";
         Log.Error(msgString, ex);
         // The reservation is cleared so that a later request is not rejected as already in
         // progress.
         CustomCertificateDeployOrchestrator.TryRemoveById(msg.DeviceId);
         await SendErrAsync(msgString, msg);
      }
   }
}
