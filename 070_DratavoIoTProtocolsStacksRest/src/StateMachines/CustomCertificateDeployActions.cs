/*
 * Runs the steps of a certificate deployment to one device over a REST HTTP connection. The steps
 * list the installed certificates, check a per-device capacity table to decide whether to remove
 * one entry or upload straight away, and upload the new certificate. Each public step returns a
 * command naming the next state, plus the operation ID found in the agent's parsed response, or
 * ErrorOccurred with a null ID. Every request goes through ExecuteApiAsync, which needs a
 * connection registered earlier through AddConnection. Failures are recorded on the deploy info by
 * TrySetError, which keeps only the first message.
 */
using BlushingPenguin.JsonPath;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Protocols.Stacks.Base;
using Dratavo.IoT.Protocols.Stacks.Base.Communication;
using Dratavo.IoT.Protocols.Stacks.Base.ParserObjects;
using Dratavo.IoT.Protocols.Stacks.Base.RestCustomStateMachines;
using Dratavo.IoT.Protocols.Stacks.Rest.Certificates.CustomCertificateDeployModels;
using Dratavo.IoT.Protocols.Stacks.Rest.Utilities;
using Dratavo.IoT.Protocols.Utilities.PACommon.PayloadParser;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace Dratavo.IoT.Protocols.Stacks.Rest.StateMachines
{
    /// <summary>
    /// Keeps no per-deployment state apart from the HTTP connection; every deployment detail comes
    /// in through the PendingCertificateDeployInfo passed to each step.
    /// </summary>
    public class CustomCertificateDeployActions : ICustomCertificateDeployActions
    {
        /// <summary>
        /// Set only by AddConnection for the Http type. While it is null, ExecuteApiAsync throws
        /// InvalidOperationException, so every step ends in ErrorOccurred.
        /// </summary>
        private RestHttpConnection HttpConnection { get; set; }

        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper<CustomCertificateDeployActions>();

        /// <summary>
        /// Used only to deserialize the agent's certificate array in state 2. Property names match
        /// regardless of case, and the enum converter lets Type and Purpose be read from their
        /// member names.
        /// </summary>
        private static readonly JsonSerializerOptions EpsonJsonOptions = new(JsonSerializerDefaults.Web)
        {
            PropertyNameCaseInsensitive = true,
            Converters = { new JsonStringEnumConverter() } 
        };

        /// <summary>
        /// Maximum number of installed certificates, keyed by device type string, purpose and type.
        /// A combination missing here stops state 2 with an error. For example, SSLTLS/CLIENT on
        /// the second device type allows 1, so a single existing match already forces a removal.
        /// </summary>
        private static readonly Dictionary<(string, CertificatePurpose, CertificateType), int> CapacityTable = new()
        {
            { ("epson-pic-t88v-printer",   CertificatePurpose.WIRELESSLAN,           CertificateType.CA), 10 },
            { ("epson-pic-t88v-printer",   CertificatePurpose.WIRELESSLAN,           CertificateType.CLIENT), 3  },
            { ("epson-pic-t88vii-printer", CertificatePurpose.SSLTLS, CertificateType.CA), 2  },
            { ("epson-pic-t88vii-printer", CertificatePurpose.SSLTLS, CertificateType.CLIENT), 1  },
            { ("epson-pic-t88vii-printer", CertificatePurpose.IEEE8021X,             CertificateType.CA), 2  },
            { ("epson-pic-t88vii-printer", CertificatePurpose.IEEE8021X,             CertificateType.CLIENT), 1  }
        };

        /// <summary>
        /// State 1: Request the list of installed certificates.
        /// </summary>
        public async Task<(EpsonCertificateCommand, string)> FetchCurrentListAsync(PendingCertificateDeployInfo info, JsonNode input)
        {
            // Any exception ends up in the catch as ErrorOccurred with a stored message. This
            // includes the ones ExecuteApiAsync throws for a null info, a missing connection or a
            // missing message definition.
            try
            {
                Log.Debug($"State 1: Fetching list of certificates. device={info?.DeviceId}, " +
                          $"current opid={info?.CurrentOperationId}, original opid={info?.OriginalTransactionOperationId}");

                // Sends no body; the TriggerList flag alone picks the request from the API's
                // message definitions.
                var (result, definition, processing) = await ExecuteApiAsync(
                    RequestProcessingFlag.TriggerList, info);

                // Applies the message definition and the same addins list to the raw response;
                // IsError is the only success test used.
                var state = RestDataParser.Parse(result.Result, definition, processing, out _);
                if (state.IsError)
                {
                    TrySetError(info, "Failed to obtain certificate list.");
                    Log.Error($"State 1: Failed to obtain certificate list. device={info?.DeviceId}, " +
                              $"current opid={info?.CurrentOperationId}, original opid={info?.OriginalTransactionOperationId}");
                    return (EpsonCertificateCommand.ErrorOccurred, null);
                }

                // The recursive "$.." path returns the first OperationID at any depth; if none
                // exists, the step still advances, with a null ID.
                var operationId = state.Result.SelectToken("$..OperationID")?.ToString();
                return (EpsonCertificateCommand.WaitForCertificateListComplete, operationId);
            }
            catch (Exception ex)
            {
                TrySetError(info, "Fetching list of certificates failed due to unexpected error");
                Log.Error($"State 1: Failed due to unexpected exception. device={info?.DeviceId}, " +
                          $"current opid={info?.CurrentOperationId}, original opid={info?.OriginalTransactionOperationId}", ex);
                return (EpsonCertificateCommand.ErrorOccurred, null);
            }
           
        }

        /// <summary>
        /// State 2: Validate capacity; if full → delete the first matching entry, otherwise upload the new certificate.
        /// </summary>
        public async Task<(EpsonCertificateCommand, string)> DeleteExistingIfFullAsync(PendingCertificateDeployInfo info, JsonNode input)
        {
            try
            {
                Log.Debug($"State 2: Deleting existing certificate if full. device={info?.DeviceId}, " +
                          $"current opid={info?.CurrentOperationId}, original opid={info?.OriginalTransactionOperationId}");

                // Expects input shaped as {"CertificateList": {"Certificates": [...]}}; a missing
                // level at either step gives null instead of throwing.
                var certNode = input?["CertificateList"]?["Certificates"];
                var certs = certNode is null
                    ? null
                    : JsonSerializer.Deserialize<CertificateInfo[]>(certNode, EpsonJsonOptions);

                // A JSON null also ends here, while an empty array passes and later counts as 0.
                if (certs == null)
                {
                    TrySetError(info, "Agent did not return 'Certificates' array.");
                    Log.Error($"State 2: Agent did not return certificates array. device={info?.DeviceId}, " +
                              $"current opid={info?.CurrentOperationId}, original opid={info?.OriginalTransactionOperationId}");
                    return (EpsonCertificateCommand.ErrorOccurred, null);
                }

                // Only count certificates that match the requested purpose AND type on the device.
                var certGroup = certs.GroupBy(c => (c.Type, c.Purpose))
                                     .FirstOrDefault(g => Equals(g.Key.Type, info?.CertificateType) &&
                                                          Equals(g.Key.Purpose, info?.CertificatePurpose));
                // Grouping uses the same pair that is filtered on, so this one group holds every
                // matching certificate; when nothing matches, certGroup is null and count falls to
                // 0.
                var list = certGroup?.ToList(); // empty/null handled below
                var count = list?.Count ?? 0;
                // info is dereferenced without a null check here, so a null info throws and is
                // handled by the catch block.
                var thresholdFound = CapacityTable.TryGetValue(
                    (info.DeviceType, info.CertificatePurpose, info.CertificateType), out var threshold);
                
                if (!thresholdFound || threshold <= 0)
                {
                    var message = $"Capacity is not defined for device='{info.DeviceType}', purpose='{info.CertificatePurpose}', type='{info.CertificateType}'.";
                    TrySetError(info, message);
                    Log.Error($"State 2: {message}");
                    return (EpsonCertificateCommand.ErrorOccurred, null);
                }
                Log.Debug($"State 2: matching count={count} (threshold={threshold}). " +
                          $"device={info?.DeviceId}, current opid={info?.CurrentOperationId}, original opid={info?.OriginalTransactionOperationId}");

                // Example: with threshold 3, three matching certificates give 3 >= 3 and one is
                // removed instead of uploading; with two, the upload runs directly.
                if (count >= threshold)
                {
                    // Every element of list already matches, so this is simply the first matching
                    // certificate in the order the agent listed them.
                    var candidate = list?.FirstOrDefault(x =>
                        Equals(x.Type,    info?.CertificateType) &&
                        Equals(x.Purpose, info?.CertificatePurpose));
                    // Falls back to index 1 when there is no candidate or its index is absent.
                    var indexToDelete = candidate?.Index ?? 1;
                    
                    Log.Info($"State 2: capacity full, deleting index={indexToDelete}. " +
                             $"device={info?.DeviceId}, current opid={info?.CurrentOperationId}, original opid={info?.OriginalTransactionOperationId}");

                    // Identifies the entry to remove by type, purpose and index, with the enums
                    // sent as their member names.
                    var body = new JsonObject
                    {
                        ["Type"]    = info.CertificateType.ToString(),
                        ["Purpose"] = info.CertificatePurpose.ToString(),
                        ["Index"]   = indexToDelete
                    };

                    var (result, definition, processing) = await ExecuteApiAsync(
                        RequestProcessingFlag.RemoveCertificate, info, body);

                    var delState = RestDataParser.Parse(result.Result, definition, processing, out _);
                    if (delState.IsError)
                    {
                        TrySetError(info, $"Failed to remove certificate at {indexToDelete}.");
                        Log.Error($"State 2: Failed because agent responded with an error. device={info?.DeviceId}, " +
                                  $"current opid={info?.CurrentOperationId}, original opid={info?.OriginalTransactionOperationId}");
                        return (EpsonCertificateCommand.ErrorOccurred, null);
                    }
                    var delOp = delState.Result.SelectToken("$..OperationID")?.ToString();
                    // Returns after the removal request alone; this call does not upload the new
                    // certificate.
                    return (EpsonCertificateCommand.WaitForRemoveCustomCA, delOp);
                }

                Log.Info($"State 2: capacity available, uploading new. device={info?.DeviceId}, " +
                         $"current opid={info?.CurrentOperationId}, original opid={info?.OriginalTransactionOperationId}");

                // Sends the original deploy request data unchanged as the upload body; a null
                // StateMachine throws and is caught below.
                var originalRequest = info?.StateMachine.Data;
                var (uploadResult, uploadDefinition, uploadProcessing) = await ExecuteApiAsync(
                    RequestProcessingFlag.UploadCertificate, info, originalRequest);

                var uploadState = RestDataParser.Parse(uploadResult.Result, uploadDefinition, uploadProcessing, out _);
                if (uploadState.IsError)
                {
                    TrySetError(info, "Failed to upload a new certificate.");
                    Log.Error($"State 2: Failed to upload a new certificate. device={info?.DeviceId}, " +
                              $"current opid={info?.CurrentOperationId}, original opid={info?.OriginalTransactionOperationId}");
                    return (EpsonCertificateCommand.ErrorOccurred, null);
                }
                var uploadOp = uploadState.Result.SelectToken("$..OperationID")?.ToString();
                // This direct-upload path returns WaitForUploadCustomCA, a different command from
                // the WaitForUploadNewCustomCA returned by state 3.
                return (EpsonCertificateCommand.WaitForUploadCustomCA, uploadOp);
            }
            catch (Exception ex)
            {
                TrySetError(info, "Deleting existing certificate / uploading failed due to unexpected error");
                Log.Error($"State 2: failed due to unexpected exception. device={info?.DeviceId}, " +
                          $"current opid={info?.CurrentOperationId}, original opid={info?.OriginalTransactionOperationId}", ex);
                return (EpsonCertificateCommand.ErrorOccurred, null);
            }
        }

        /// <summary>
        /// State 3: Upload the new certificate to the agent.
        /// </summary>
        public async Task<(EpsonCertificateCommand, string)> UploadNewAsync(PendingCertificateDeployInfo info, JsonNode input)
        {
            try
            {
                Log.Debug($"State 3: uploading new certificate to a device: device={info?.DeviceId}, " +
                          $"current opid={info?.CurrentOperationId}, original opid={info?.OriginalTransactionOperationId}");
                
                // Uses the same body as the direct upload in state 2: the data held by the
                // deploy's state machine.
                var originalRequest = info?.StateMachine.Data;

                var (result, definition, processing) = await ExecuteApiAsync(
                    RequestProcessingFlag.UploadCertificate, info, originalRequest);

                var state = RestDataParser.Parse(result.Result, definition, processing, out _);
                if (state.IsError)
                {
                    TrySetError(info, "Failed to upload a new certificate.");
                    Log.Error($"State 3: failed to upload a new certificate. device={info?.DeviceId}, " +
                              $"current opid={info?.CurrentOperationId}, original opid={info?.OriginalTransactionOperationId}");
                    return (EpsonCertificateCommand.ErrorOccurred, null);
                }

                var operationId = state.Result.SelectToken("$..OperationID")?.ToString();
                // Hands back the upload's operation ID with WaitForUploadNewCustomCA.
                return (EpsonCertificateCommand.WaitForUploadNewCustomCA, operationId);
            }
            catch (Exception ex)
            {
                TrySetError(info, "Failed to upload a new certificate due to unexpected error");
                Log.Error($"State 3: Failed due to unexpected exception. device={info?.DeviceId}, " +
                          $"current opid={info?.CurrentOperationId}, original opid={info?.OriginalTransactionOperationId}", ex);
                return (EpsonCertificateCommand.ErrorOccurred, null);
            }
            
        }

        /// <summary>
        /// Keeps only Http connections; Default returns early and other types are ignored. A later
        /// Http call replaces the earlier connection, and the cast throws InvalidCastException if
        /// the connection is not a RestHttpConnection.
        /// </summary>
        public void AddConnection(IConnection connection, ConnectionType type = default)
        {
            if (type == ConnectionType.Default) return;
            if (type == ConnectionType.Http) HttpConnection = (RestHttpConnection)connection;
        }

        private InputNG CreateDummyInputNG(PendingCertificateDeployInfo info)
        {
            // TryAdd leaves any existing PreventPayloadAndHeaderCaching entry untouched; the
            // device ID is then set so the request targets this deployment's device.
            var input = InputNG.Dummy;
            input.AdditionalBatchItems.TryAdd("PreventPayloadAndHeaderCaching", true);
            input.DeviceId = info.DeviceId;
            return input;
        }

        /// <summary>
        /// Validates info, the connection and the message definition in that order, throwing on the
        /// first failure, then sends the request. It returns the definition and addins with the
        /// result so callers can pass all three to RestDataParser.Parse.
        /// </summary>
        private async Task<(RestMessageHandler.TResult, ReqRespDefinition, List<BaseParserObject>)> ExecuteApiAsync(RequestProcessingFlag flag, PendingCertificateDeployInfo info, JsonNode resource = null)
        {
            if (info == null)
            {
                Log.Error("ExecuteApiAsync: 'info' is null.");
                throw new ArgumentNullException(nameof(info));
            }

            if (HttpConnection == null)
            {
                Log.Error("ExecuteApiAsync: HTTP connection is not initialized.");
                throw new InvalidOperationException("HTTP connection is not initialized.");
            }

            // Resolves the API definition by the deployment's ApiId from the shared
            // RestStateObject instance.
            var api = RestStateObject.Instance.GetApiDefinitions<RestAPI>(info.ApiId);
            // Either a missing API or a flag missing from it throws a plain Exception, which the
            // calling step turns into ErrorOccurred.
            if (api == null || !api.TryGetMessageDef(flag, out var msgDef))
            {
                Log.Error($"ExecuteApiAsync: message definition not found. api={info.ApiId}, flag={flag}");
                throw new Exception($"Message definition for '{flag}' not found for ApiId='{info.ApiId}'.");
            }
            var input = CreateDummyInputNG(info);
            // When no body is given, Resource keeps whatever value the input already had.
            if (resource != null) input.Resource = resource;

            var addins = new List<BaseParserObject> { input, info.Settings };
            // The settings must be RestSettings; any other settings type makes this cast throw.
            var result = await HttpConnection.ExecuteRequestAsync(api, (RestSettings)info.Settings, msgDef, addins);
            return (result, msgDef, addins);
        }

        /// <summary>
        /// The first message wins: later errors never overwrite it, and a whitespace-only message
        /// counts as empty. A null info is ignored, so the error paths themselves do not throw.
        /// </summary>
        private static void TrySetError(PendingCertificateDeployInfo info, string message)
        {
            if (info == null) return;
            if (string.IsNullOrWhiteSpace(info.ErrorMessage))
                info.ErrorMessage = message;
        }
    }
}
