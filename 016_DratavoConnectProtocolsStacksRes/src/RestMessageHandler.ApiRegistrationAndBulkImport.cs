/*
 * Handles REST API instance registration for a list of addresses, bulk import of devices from a
 * CSV file, pushing the Connect and filestore root certificates to a registered instance, and
 * dispatching device actions. For registration, the "Settings" node of the incoming message is
 * copied once per address, and each copy is validated and registered concurrently. Print-server
 * origins get an API-registered message with device ids, while other origins first have their
 * credentials stored in the state object. Bulk import parses the file synchronously, then runs
 * batches on a background task that holds BulkImportDevicesSemaphore for the whole run and ends by
 * sending a finished message. Device actions and bulk import return before their work is done, and
 * their results are sent later as separate messages.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using BlushingPenguin.JsonPath;
using Microsoft.Extensions.Configuration;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Stacks.Base;
using Dratavo.Connect.Protocols.Stacks.Base.Communication;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Stacks.Rest.BulkImportHandlers;
using Dratavo.Connect.Protocols.Stacks.Rest.Print;
using Dratavo.Connect.Protocols.Stacks.Rest.Utilities;
using Dratavo.Connect.Protocols.Stacks.Rest.Webhook;
using Dratavo.Connect.Protocols.Utilities.Messages;
using Dratavo.Connect.Protocols.Utilities.NetworkLocator;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using Dratavo.Connect.Protocols.Utilities.PACommon.Connections;
using Dratavo.Connect.Protocols.Utilities.PACommon.PayloadParser;
using Dratavo.PrintServer.Common.LanguageConverter;

namespace Dratavo.Connect.Protocols.Stacks.Rest
{
    public partial class RestMessageHandler : BaseMessageHandler<RestAPI, ReqRespDefinition>, IMessageHandler<WebhookAsyncResponseData>, IMessageHandler<PresenceRegistrationMsg>, IPicMessagesSender
    {
        /// <summary>
        /// Two addresses give two registrations running at once, each with its own settings copy
        /// whose ApiIpAddress is the trimmed address. An empty list leaves Task.WhenAll with
        /// nothing to wait on, so it completes at once.
        /// </summary>
        private async Task PerformApiRegistrationForSearchAsync(List<string> addresses, InputNG msg, RestAPI apiDefs)
        {
            // Null when the message has no "Settings" node or it deserializes to null; in that
            // case nothing is registered.
            RestSettings? baseSettings = msg.GetValue<JsonNode>("Settings")?.Deserialize<RestSettings>(JsonSerializerOptions);

            if (baseSettings == null)
            {
                Log.Error($"Warning: no credentials information is found, new API instances registration will not be performed for protocol {msg.ApiId}");
                return;
            }

            // Set once on the shared message before any task starts, because every registration
            // below reads the same msg.
            msg.AdditionalBatchItems["PreventPayloadAndHeaderCaching"] = true;

            var listTask = new List<Task>();

            foreach (var address in addresses)
            {
                var newAddress = address.Trim();
                // A separate settings object per address keeps each task's ApiIpAddress apart from
                // the other tasks and from baseSettings.
                var newSettings = baseSettings.CreateShallowCopy();
                newSettings.ApiIpAddress = newAddress;
                // The task is started but not awaited here, so registrations overlap. Its bool
                // result is discarded; failures show up only as alerts and log entries.
                listTask.Add(PerformApiRegistration(msg, apiDefs, newSettings));
            }

            // Completes once every registration has finished. Because PerformApiRegistration
            // catches its own exceptions, one failing address does not fault this await.
            await Task.WhenAll(listTask).ConfigureAwait(false);
        }

        /// <summary>
        /// This returns false when validation fails, print-server device ids are missing or an exception is thrown.
        /// Each call handles its own exceptions, so one failing address does not fault the
        /// Task.WhenAll in the caller.
        /// </summary>
        private async Task<bool> PerformApiRegistration(InputNG msg, RestAPI apiDefs, RestSettings settings)
        {
            try
            {
                // On a failed validation, a PACustomAlert carrying PAErrorCode.RegistrationFailed
                // is sent back over the originating connection type, and no credentials are
                // stored.
                if (!await ValidateRegistrationAsync(msg, apiDefs, settings).ConfigureAwait(false))
                {
                    var errorMessage = new PACustomAlertMessage("Registration failed for an API instance at " + settings.ApiIpAddress,
                        PAErrorCode.RegistrationFailed, ConnectionStatusEvent.None);

                    var customAlertMsg = new InputNG("PACustomAlert", ConnectionInfo.Default)
                    {
                        TransactionId = TransactionHelper.GetTransactionId(),
                        ApiId = msg.ApiId,
                        Resource = JsonSerializer.SerializeToNode(errorMessage, JsonSerializerOptions)
                    };

                    SendResponseToServerConnectionHandler(customAlertMsg, msg, this, msg.Connection.OriginConnectionType);
                    Log.Error("Registration failed for an API instance at " + settings.ApiIpAddress);
                    return false;
                }

                // The print-server path returns early, so AddRegistrationCredentialsToStateObject
                // is never called for it.
                if (msg.Connection.OriginConnectionType == ConnectionType.PrintServer
                    && settings is PrinterSettings printerSettings)
                {
                    // An empty device id string means nothing is sent to the print server and the
                    // registration counts as failed.
                    if (string.IsNullOrEmpty(printerSettings.DeviceIdsString))
                    {
                        Log.Error("Expected to have device ids after discover but it is missing. Cannot send to Print Server");
                        return false;
                    }

                    // send api registered to print server with list of device ids
                    SendApiRegisteredMessageToPS(msg, printerSettings.DeviceIdsString);
                    return true;
                }

                // Credentials are stored before the registered message goes out, so the instance
                // is already in the state object when the message is sent.
                AddRegistrationCredentialsToStateObject(msg, apiDefs, settings);
                SendApiRegisteredMessageToTE(msg.ApiId, settings.ApiIpAddress, settings);
            }
            catch (Exception ex)
            {
                Log.Error("Registration failed with exception for an API instance at " + settings.ApiIpAddress, ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads InputFile from the message's Resource and asks the bulk import handler for
        /// msg.ApiId to turn the CSV into one RestSettings per device. It returns an error for a
        /// bad file or a busy import; otherwise it replies at once that the import has started.
        /// </summary>
        protected override async Task<InputNG?> ProcessBulkImportDevicesAsync(InputNG msg, RestAPI apiDefinitions)
        {
            IList<RestSettings> restSettings;
            try
            {
                // A null Resource or a missing InputFile yields a null inputFile, which is passed
                // on to TryGetSettingsFromCsvFile.
                var inputFile = msg.Resource?.SelectToken("InputFile")?.Deserialize<FileType>(JsonSerializerOptions);

                if (!RestBulkImportFactory.Get(msg.ApiId).TryGetSettingsFromCsvFile(inputFile, out restSettings, out var errorMessage))
                {
                    return Error("Invalid input file: " + errorMessage, true);
                }

                // Lets the caller get an immediate error while an import is running. The semaphore
                // is actually acquired later, inside the background task.
                if (BulkImportDevicesSemaphore.CurrentCount == 0)
                {
                    return Error("Unable to start bulk import: an import is already in progress", false);
                }

                // Register and discover devices async
                _ = Task.Run(async () => await RegisterAndDiscoverDevicesInBatchAsync(apiDefinitions, msg, restSettings).ConfigureAwait(false));

                return Success($"Started bulk importing of {restSettings.Count} device(s)");
            }
            catch (Exception ex)
            {
                return Error("Exception when bulk importing devices", ex);
            }
        }

        /// <summary>
        /// Runs every batch while holding BulkImportDevicesSemaphore, adds up the successes and
        /// failed instance ids, and sends a single summary message at the end.
        /// </summary>
        private async Task RegisterAndDiscoverDevicesInBatchAsync(RestAPI apiDefinitions, InputNG msg, IList<RestSettings> allRestSettings)
        {
            // A zero timeout tries to take the semaphore without waiting. If it is already held,
            // this run is dropped after a warning, and the finally block below is never reached,
            // so there is nothing to release.
            if (!await BulkImportDevicesSemaphore.WaitAsync(0).ConfigureAwait(false))
            {
                Log.Warn("Another bulk import is already in progress");
                return;
            }

            try
            {
                Log.Info($"Bulk importing {allRestSettings.Count} device(s)");

                var successCount = 0;
                var processedCount = 0;

                // Chunk splits the list into arrays of BulkImportBatchSize, and the last array may
                // be shorter. With 250 devices and a batch size of 100, the sizes are 100, 100 and
                // 50.
                var batches = allRestSettings.Chunk(BulkImportBatchSize);

                var failureApiInstanceIds = new List<string>();

                foreach (var batch in batches)
                {
                    // Batches are awaited one after another, so only one batch is in flight at a
                    // time.
                    var result = await RegisterAndDiscoverBatch(batch, apiDefinitions, msg);

                    processedCount += batch.Length;
                    successCount += result.SuccessCount;
                    failureApiInstanceIds.AddRange(result.FailureApiInstanceIDs);

                    // After the second batch of that example, with 150 successes so far, this logs
                    // "Progress: 200/250, discovered 150/200".
                    Log.Info($"Progress: {processedCount}/{allRestSettings.Count}, discovered {successCount}/{processedCount}");
                }

                Log.Info($"Completed bulk importing {allRestSettings.Count} device(s). Number of devices discovered: {successCount}");

                var returnMsg = BuildBulkImportDevicesFinishedMessage(apiDefinitions.Id, processedCount, successCount, failureApiInstanceIds);
                // The summary goes back through the connection handler with the original msg as
                // its origin.
                SendResponseToServerConnectionHandler(returnMsg, msg, this);
            }
            catch (Exception ex)
            {   // we have the catch here intentionally, since this runs in the background with no caller awaiting it
                Log.Error($"Exception bulk importing of {allRestSettings.Count} devices", ex);
            }
            finally
            {
                BulkImportDevicesSemaphore.Release();
            }
        }

        /// <summary>
        /// Looks up the message definition for this flag and the instance's settings, and checks
        /// that the Connect CA PEM is present. It then sends the certificate and its SHA-256 hash
        /// to the device and reports success or the parsed error message.
        /// </summary>
        protected override async Task<InputNG?> UpdateConnectRootCertificateForProtocolInstanceAsync(InputNG msg, RestAPI apiDefinitions)
        {
            ReqRespDefinition? messageDefinition = apiDefinitions.GetMessageDef(RequestProcessingFlag.UpdateConnectRootCertificate);
            if (messageDefinition == null)
            {
                return Error("Cannot find message for updating connect root certificate");
            }

            // Retrieve API instance settings
            RestSettings? settings = RestStateObject.Instance.GetSettings(msg.ApiId, msg.ApiInstanceId);
            if (settings == null)
            {
                return Error($"Protocol stack is not initialized: for instance {msg.ApiInstanceId} of API {msg.ApiId}");
            }

            // Validate Connect Root Certificate availability
            if (string.IsNullOrEmpty(RestStateObject.Instance.ConnectCaCertPublicPem))
            {
                return Error("Connect Root Certificate is not available");
            }

            var certificateToSend = new CertificateToSend
            {
                CertificateContent = RestStateObject.Instance.ConnectCaCertPublicPem,
                CertificateHash = RestStateObject.Instance.ConnectCaCertPublicPemHashSha256
            };
            // This replaces the incoming Resource. Because msg is passed in objectsForReqResp, the
            // certificate payload is what the request execution gets from it.
            msg.Resource = JsonSerializer.SerializeToNode(certificateToSend);

            var objectsForReqResp = new List<BaseParserObject> { msg, settings };
            var result = await HttpConnection.ExecuteRequestAsync(apiDefinitions, settings, messageDefinition, objectsForReqResp);
            // The response is parsed even on success, but respState.ErrorMsg is only used when
            // result.IsError is set.
            ResponseState respState = RestDataParser.Parse(result.Result, messageDefinition, objectsForReqResp, out _);
            if (result.IsError)
            {
                return Error("Failed to update connect root certificate: " + respState.ErrorMsg);
            }

            return Success("Successfully updated connect root certificate");
        }

        /// <summary>
        /// Works the same way as the Connect root certificate update. The availability check reads
        /// FsRootCertificateData, while the content sent is FsRootCertificateForSendingToDevice
        /// together with its SHA-256 hash.
        /// </summary>
        protected override async Task<InputNG?> UpdateFileStoreRootCertificateForProtocolInstanceAsync(InputNG msg, RestAPI apiDefinitions)
        {
            ReqRespDefinition? messageDefinition = apiDefinitions.GetMessageDef(RequestProcessingFlag.UpdateFileStoreRootCertificate);
            if (messageDefinition == null)
            {
                return Error("Cannot find message for updating filestore root certificate");
            }

            // Retrieve API instance settings
            RestSettings? settings = RestStateObject.Instance.GetSettings(msg.ApiId, msg.ApiInstanceId);
            if (settings == null)
            {
                return Error($"Protocol stack is not initialized: for instance {msg.ApiInstanceId} of API {msg.ApiId}");
            }

            // Validate Filestore Root Certificate availability
            if (string.IsNullOrEmpty(RestStateObject.Instance.FileStoreModule.FsRootCertificateData))
            {
                return Error("Filestore Root Certificate is not available");
            }

            var certificateToSend = new CertificateToSend
            {
                CertificateContent = RestStateObject.Instance.FileStoreModule.FsRootCertificateForSendingToDevice,
                CertificateHash = RestStateObject.Instance.FileStoreModule.FsRootCertificateHashSha256
            };
            // As in the Connect certificate update, msg goes into objectsForReqResp, so the
            // certificate replaces the incoming Resource for the request.
            msg.Resource = JsonSerializer.SerializeToNode(certificateToSend);

            var objectsForReqResp = new List<BaseParserObject> { msg, settings };
            var result = await HttpConnection.ExecuteRequestAsync(apiDefinitions, settings, messageDefinition, objectsForReqResp);
            ResponseState respState = RestDataParser.Parse(result.Result, messageDefinition, objectsForReqResp, out _);

            if (result.IsError)
            {
                return Error("Failed to update filestore root certificate: " + respState.ErrorMsg);
            }

            return Success("Successfully updated filestore root certificate");
        }

        /// <summary>
        /// An unknown action, an unsupported action or a missing instance gives an immediate error.
        /// Every other action starts a background task and returns null, so the caller gets no
        /// direct response, and the action's outcome is produced inside that task.
        /// </summary>
        protected override async Task<InputNG?> ProcessDeviceActionAsync(InputNG msg, RestAPI apiDefinitions, ReqRespDefinition? messageDefinition)
        {
            if (messageDefinition == null)
            {
                return Error("Unknown message " + msg.MessageId);
            }

            if (messageDefinition.RequestProcessing == RequestProcessingFlag.NotSupported)
            {
                return Error($"Action {msg.MessageId} is not supported by device {msg.DeviceId} of type {msg.DeviceType}");
            }

            RestSettings? settings = RestStateObject.Instance.GetSettings(msg.ApiId, msg.ApiInstanceId);
            if (settings == null)
            {
                return Error($"Protocol stack is not initialized: for instance {msg.ApiInstanceId} of API {msg.ApiId}");
            }

            // The flags are checked in this order and the first match wins; any flag not listed
            // falls through to the general request path at the end.
            if (messageDefinition.RequestProcessing == RequestProcessingFlag.DownloadFirmwareFileFromFilestoreAndPushToDevice)
            {
                // The settings found above are captured by the lambda, so the background task uses
                // this instance even if the state object changes later.
                _ = Task.Run(async () => await ProcessPushFirmwareUpdateAsync(msg, settings, apiDefinitions, messageDefinition));
                return null;
            }

            if (messageDefinition.RequestProcessing == RequestProcessingFlag.CustomCertificateDeploy)
            {
                _ = Task.Run(async () => await ProcessCustomDeployCertificateAsync(msg, settings, messageDefinition));
                return null;
            }

            if (messageDefinition.RequestProcessing is RequestProcessingFlag.DownloadTextResponse or RequestProcessingFlag.DownloadBinaryResponse)
            {
                _ = Task.Run(async () => await ProcessDeviceActionRequestAndHandleTextOrBinaryResponseAsync(msg, settings, apiDefinitions, messageDefinition));
                return null;
            }

            if (messageDefinition.RequestProcessing == RequestProcessingFlag.DownloadFileFromFilestoreAndPushToDevice)
            {
                _ = Task.Run(async () => await ProcessDeviceActionPushFileFromFilestoreAsync(msg, settings, apiDefinitions, messageDefinition));
                return null;
            }

            // The general path awaits the request and response handling, then sends the resulting
            // response for msg through SendDeviceActionResponseAsync.
            _ = Task.Run(async () =>
            {
                InputNG? response = await ProcessDeviceActionRequestAndHandleResponseAsync(msg, settings, apiDefinitions, messageDefinition).ConfigureAwait(false);
                await SendDeviceActionResponseAsync(response, msg).ConfigureAwait(false);
            });

            return null;
        }
    }
}
