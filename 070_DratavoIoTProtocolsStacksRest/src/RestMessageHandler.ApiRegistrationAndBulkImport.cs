/*
 * Registers REST API instances, bulk-imports devices from an input file, pushes root certificates
 * to instances and dispatches device actions. In a bulk import, the file is turned into a settings
 * list and the reply is returned at once, while a background task takes a semaphore and works
 * through the list in batches of five. Each batch registers all its instances in parallel, waits a
 * fixed delay, then discovers devices on the instances that registered, and one finished message
 * follows the last batch. Certificate updates and device actions read instance settings from the
 * shared RestStateObject singleton. Device actions run on background tasks and return null,
 * because their responses are sent from those tasks.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Dratavo.IoT.Protocols.Stacks.Base;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Common.Definitions;
using Dratavo.IoT.Common.Definitions.DataTypes;
using Dratavo.IoT.Protocols.Stacks.Base.ParserObjects;
using Dratavo.IoT.Protocols.Stacks.Rest.BulkImportHandlers;
using Dratavo.IoT.Protocols.Stacks.Rest.Utilities;
using Dratavo.IoT.Protocols.Utilities.PACommon;
using Dratavo.IoT.Protocols.Stacks.Rest.Webhook;
using Dratavo.IoT.Protocols.Utilities.PACommon.Connections;
using Dratavo.IoT.Protocols.Utilities.Messages;

namespace Dratavo.IoT.Protocols.Stacks.Rest
{
    public partial class RestMessageHandler : BaseMessageHandler<RestAPI, ReqRespDefinition>, IPicMessagesSender
    {
        /// <summary>
        /// Validates the instance's registration. On failure it sends a CommunicationError alert to
        /// the TE connection handler and returns false. On success it stores the credentials and
        /// announces the registered API, keyed by the instance's IP address.
        /// </summary>
        private async Task<bool> PerformApiRegistration(InputNG msg, RestAPI apiDefs, RestSettings settings)
        {
            try
            {
                var registrationIsSuccessful = await ValidateRegistrationAsync(msg, apiDefs, settings).ConfigureAwait(false);
                if (!registrationIsSuccessful)
                {
                    var errorMessage = $"Registration failed for an API instance at {settings.ApiIpAddress}";
                    // The alert uses the incoming message's ApiId and a fresh transaction id. Its
                    // text names the failing address.
                    var customAlertMsg = new InputNG(MsgNames.PACustomAlert,ConnectionInfo.Default)
                    {
                        TransactionId = TransactionHelper.GetTransactionId(),
                        ApiId = msg.ApiId,
                        Resource = JsonSerializer.SerializeToNode(new PACustomAlertMessage(
                                errorMessage,
                                PAErrorCode.CommunicationError,
                                ConnectionStatusEvent.Unknown), JsonSerializerOptions)
                    };
                    
                    SendToTEConnectionHandler(customAlertMsg, this);
                    Log.Error($"Registration failed for an API instance at {settings.ApiIpAddress}");
                    return false;
                }

                // Credentials go into the state object before the registered message is sent.
                AddRegistrationCredentialsToStateObject(msg, apiDefs, settings);

                SendApiRegisteredMessage(msg.ApiId, settings.ApiIpAddress, settings);
            }
            catch (Exception e)
            {
                Log.Error($"Registration failed with exception for an API instance at {settings.ApiIpAddress}", e);
                return false;
            }
            // A failed validation or anything thrown above leads to false. Only a completed
            // registration returns true.
            return true;
        }

        /// <summary>
        /// Returns as soon as the import has been started, so the reply reports only how many
        /// settings were read, not how many devices were discovered.
        /// </summary>
        protected override async Task<InputNG> ProcessBulkImportDevicesAsync(InputNG msg, RestAPI apiDefinitions)
        {
            try
            {
                // When the resource or its "InputFile" token is missing, null reaches
                // TryGetSettingsFromCsvFile, and a failed parse returns its error message to the
                // caller.
                var restSettingsList = msg.Resource?.SelectToken("InputFile")?.Deserialize<FileType>(JsonSerializerOptions);
                if (!RestBulkImportFactory.Get(msg.ApiId).TryGetSettingsFromCsvFile(restSettingsList, out var allRestSettings, out var errorMessage))
                {
                    return Error($"Invalid input file: {errorMessage}", true);
                }

                // The semaphore is actually taken later, in
                // RegisterAndDiscoverDevicesInBatchAsync, with a zero timeout. This check rejects
                // a request while an earlier import still holds it.
                if (BulkImportDevicesSemaphore.CurrentCount == 0)
                {
                    return Error("Unable to start bulk import: an import is already in progress", false);
                }

                // as this could be a long-running task, we will process it asynchronously
                _ = Task.Run(async () =>
                {
                    // The task is discarded. Exceptions inside it are caught and logged by
                    // RegisterAndDiscoverDevicesInBatchAsync itself.
                    await RegisterAndDiscoverDevicesInBatchAsync(apiDefinitions, msg, allRestSettings)
                        .ConfigureAwait(false);
                });

                return Success($"Started bulk importing of {allRestSettings.Count} device(s)");
            }
            catch (Exception ex)
            {
                return Error("Exception when bulk importing devices", ex);
            }
        }

        /// <summary>
        /// Runs a whole import under BulkImportDevicesSemaphore. It sends one finished message with
        /// the totals and the addresses that failed.
        /// </summary>
        private async Task RegisterAndDiscoverDevicesInBatchAsync(RestAPI apiDefinitions, InputNG msg, IList<RestSettings> allRestSettings)
        {
            // WaitAsync(0) does not wait: it returns false at once when another import holds the
            // semaphore.
            if (!await BulkImportDevicesSemaphore.WaitAsync(0).ConfigureAwait(false))
            {
                Log.Warn("Another bulk import is already in progress");
                // This return comes before the try block, so the finally block does not release a
                // semaphore this call never acquired.
                return;
            }
            
            try
            {
                Log.Info($"Bulk importing {allRestSettings.Count} device(s)");
                // batch to process 5 API instances
                const int batchSize = 5;

                var successCount = 0;
                var processedCount = 0;
                // Chunk splits the list into arrays of at most five. For example, 12 settings give
                // batches of 5, 5 and 2.
                var batches = allRestSettings.Chunk(batchSize);
                var failureApiInstanceIds = new List<string>();
                var discoverDef = apiDefinitions.GetMessageDef(RequestProcessingFlag.DiscoverDevices);

                // Without a discover definition the import ends with no finished message, though
                // the finally block still releases the semaphore.
                if (discoverDef == null) 
                {
                    Log.Error($"Couldn't find discover message definition for {apiDefinitions.Id}");
                    return;
                }


                // Batches run one after another, and each batch is awaited in full before the next
                // starts, so at most five instances are handled at a time.
                foreach (var batch in batches)
                {
                    var (numberDiscovered, failures) = await RegisterAndDiscoverBatch(batch, discoverDef, apiDefinitions, msg);

                    // processedCount grows by the batch size whether or not the devices succeeded.
                    // successCount grows only by the number of successful discoveries.
                    processedCount += batch.Length;
                    successCount += numberDiscovered;
                    failureApiInstanceIds.AddRange(failures);
                    
                    // With 12 settings, after the second batch this logs "Progress: 10/12"
                    // followed by the discovered count out of 10.
                    Log.Info($"Progress: {processedCount}/{allRestSettings.Count}, discovered {successCount}/{processedCount}");
                }

                Log.Info($"Completed bulk importing {allRestSettings.Count} device(s). Number of devices discovered: {successCount}");
                
                // The finished message carries the API id, the processed and discovered counts,
                // and the IP addresses of instances that failed registration or discovery.
                var bulkImportDevicesFinishedMessage = BuildBulkImportDevicesFinishedMessage(apiDefinitions.Id, processedCount, successCount, failureApiInstanceIds);
                SendToTEConnectionHandler(bulkImportDevicesFinishedMessage, this);
                
            }
            catch (Exception e)
            {
                // An exception stops the remaining batches, and no finished message is sent.
                Log.Error($"Exception bulk importing of {allRestSettings.Count} devices", e);
            }
            finally
            {
                BulkImportDevicesSemaphore.Release();
            }
        }

        /// <summary>
        /// Checks, in this order, that the message definition exists, that the instance has
        /// settings and that the Connect root certificate PEM is present. It returns an error at
        /// the first check that fails, before any request is made.
        /// </summary>
        protected override async Task<InputNG> UpdateConnectRootCertificateForProtocolInstanceAsync(InputNG msg,
            RestAPI apiDefinitions)
        {
            var messageDefinition = apiDefinitions.GetMessageDef(RequestProcessingFlag.UpdateConnectRootCertificate);

            if (messageDefinition == null)
                return Error("Cannot find message for updating connect root certificate", false);

            var settings = RestStateObject.Instance.GetSettings(msg.ApiId, msg.ApiInstanceId);
            if (settings == null)
                return Error(
                    $"Protocol stack is not initialized: for instance {msg.ApiInstanceId} of API {msg.ApiId}", false);

            if (string.IsNullOrEmpty(RestStateObject.Instance.ConnectCaCertPublicPem))
                return Error("Connect Root Certificate is not available", false);
            
            var certificateToSend = new CertificateToSend
            {
                CertificateContent = RestStateObject.Instance.ConnectCaCertPublicPem,
                CertificateHash = RestStateObject.Instance.ConnectCaCertPublicPemHashSha256
            };
            
            // msg.Resource is replaced with the certificate and its SHA-256 hash. The request is
            // then built from objList, which holds both this message and the instance settings.
            msg.Resource = JsonSerializer.SerializeToNode(certificateToSend);
            var objList = new List<BaseParserObject> {msg, settings};
            
            var (result, isError) = await HttpConnection.ExecuteRequestAsync(apiDefinitions, settings, messageDefinition, objList);
            
            // The response is parsed even when the request reports an error, so that
            // state.ErrorMsg can be put into the error reply.
            var state = RestDataParser.Parse(result, messageDefinition, objList, out var discoveredDevices);
            if (isError)
                return Error("Failed to update connect root certificate: " + state.ErrorMsg, false);

            return Success("Successfully updated connect root certificate");
        }

        /// <summary>
        /// Follows the same steps as the Connect certificate update, but takes the certificate
        /// content and hash from the file store module.
        /// </summary>
        protected override async Task<InputNG> UpdateFileStoreRootCertificateForProtocolInstanceAsync(InputNG msg,
            RestAPI apiDefinitions)
        {
            var messageDefinition = apiDefinitions.GetMessageDef(RequestProcessingFlag.UpdateFileStoreRootCertificate);

            if (messageDefinition == null)
                return Error("Cannot find message for updating filestore root certificate", false);

            var settings = RestStateObject.Instance.GetSettings(msg.ApiId, msg.ApiInstanceId);
            if (settings == null)
                return Error(
                    $"Protocol stack is not initialized: for instance {msg.ApiInstanceId} of API {msg.ApiId}", false);

            if (string.IsNullOrEmpty(RestStateObject.Instance.FileStoreModule.FsRootCertificateData))
                return Error("Filestore Root Certificate is not available", false);
            
            var certificateToSend = new CertificateToSend
            {
                CertificateContent = RestStateObject.Instance.FileStoreModule.FsRootCertificateForSendingToDevice,
                CertificateHash = RestStateObject.Instance.FileStoreModule.FsRootCertificateHashSha256
            };

            msg.Resource = JsonSerializer.SerializeToNode(certificateToSend);
            var objList = new List<BaseParserObject> { msg, settings };

            var (result, isError) = await HttpConnection.ExecuteRequestAsync(
                apiDefinitions, settings, messageDefinition, objList);

            var state = RestDataParser.Parse(result, messageDefinition, objList, out var discoveredDevices);
            if (isError)
                return Error("Failed to update filestore root certificate: " + state.ErrorMsg, false);

            return Success("Successfully updated filestore root certificate");
        }

        /// <summary>
        /// Unknown or unsupported actions and uninitialised instances are rejected at once with an
        /// error reply. Every other action continues on a background task, and null is returned.
        /// </summary>
        protected override async Task<InputNG> ProcessDeviceActionAsync(InputNG msg, RestAPI apiDefinitions, ReqRespDefinition messageDefinition)
        {
            if (messageDefinition == null)
            {
                return Error($"Unknown message {msg.MessageId}", false);
            }

            if (messageDefinition.RequestProcessing == RequestProcessingFlag.NotSupported)
            {
                return Error($"Action {msg.MessageId} is not supported by device {msg.DeviceId} of type {msg.DeviceType}", false);
            }

            var settings = RestStateObject.Instance.GetSettings(msg.ApiId, msg.ApiInstanceId);
            if (settings == null) return Error($"Protocol stack is not initialized: for instance {msg.ApiInstanceId} of API {msg.ApiId}", false);

            // Firmware update submissions and custom certificate deployments have their own
            // handlers, which send their own responses.
            if (messageDefinition.RequestProcessing == RequestProcessingFlag.SubmitAppUpdate)
            {
                _ = Task.Run(async () =>
                {
                    await ProcessPushFirmwareUpdateAsync(msg, settings, apiDefinitions, messageDefinition);
                });
                // we'll take care of the sending of response messages in the above task, thus return null
                return null;
            }

            if (messageDefinition.RequestProcessing == RequestProcessingFlag.DeployCustomCertificate)
            {
                _ = Task.Run(async () =>
                {
                    await ProcessCustomDeployCertificateAsync(msg, settings, messageDefinition);
                });
                // we'll take care of the sending of response messages in the above task, thus return null
                return null;
            }

            // For every other action, the request is executed, its response is handled, and the
            // result is sent back against the original message.
            _ = Task.Run(async () =>
            {
                var response =
                    await ProcessDeviceActionRequestAndHandleResponseAsync(msg, settings, apiDefinitions,
                            messageDefinition)
                        .ConfigureAwait(false);
                await SendDeviceActionResponseAsync(response, msg).ConfigureAwait(false);
            });

            // we'll take care of the sending of response messages in the above task, thus return null
            return null;
        }

        /// <summary>
        /// Returns the number of instances whose discovery succeeded, together with the IP
        /// addresses of those that failed in either phase.
        /// </summary>
        private async Task<(int successCount, IEnumerable<string> failures)> RegisterAndDiscoverBatch(
            IEnumerable<RestSettings> batch,
            ReqRespDefinition discoverDef,
            RestAPI apiDefinitions,
            InputNG msg)
        {
            var successCount = 0;
            // register in parallel
            var regResult = await Task.WhenAll(
                batch.Select(async s =>
                {
                    // Despite its name, this variable holds the whole settings object. Its
                    // ApiIpAddress is read later to report failures.
                    var apiIpAddress = s;
                    var isSuccess = await PerformApiRegistration(msg, apiDefinitions, s);

                    return (apiIpAddress, isSuccess);
                }));
            // Both queries are lazy. failedRegs is evaluated only when the Union below is
            // enumerated.
            var failedRegs = regResult.Where(r => !r.isSuccess).Select(r => r.apiIpAddress.ApiIpAddress);
            var toDiscover = regResult.Where(r => r.isSuccess).Select(r => r.apiIpAddress).ToList();
            
            await Task.Delay(NewDevicesMessageDelayMs); // to make sure message for registration happens before each device discovery

            // discover in parallel
            var discoverResult = await Task.WhenAll(toDiscover.Select(async s =>
            {
                var (success, discoveredDevices) =
                    await ValidateRegistrationWithDiscoverDevicesDefinitionAsync(msg, apiDefinitions, discoverDef, s);
                return (discoveredApi: s, success, discoveredDevices);
            }));
            var failedDiscover = discoverResult.Where(d => !d.success).Select(d => d.discoveredApi.ApiIpAddress);
            
            foreach (var discovery in discoverResult.Where(d => d.success))
            {
                successCount++;
                // Each successful discovery sends its own NewDevices message, with the instance's
                // IP address as ApiInstanceId and its discovered devices serialized as an array.
                var newDevicesMessage = new InputNG(MsgNames.NewDevices, ConnectionInfo.Default, ConnectionStatusEvent.Connect)
                    {
                        NewDevices = JsonSerializer.SerializeToNode(discovery.discoveredDevices, JsonSerializerOptions)?.AsArray(),
                        TransactionId = TransactionHelper.GetTransactionId(),
                        ApiId = msg.ApiId, 
                        ApiInstanceId = discovery.discoveredApi.ApiIpAddress
                    };

                SendToTEConnectionHandler(newDevicesMessage, this);
            }
            
            // Union drops duplicates. For example, two settings with the same address that both
            // fail registration are reported once.
            return (successCount, failedRegs.Union(failedDiscover));
        }
    }
}
