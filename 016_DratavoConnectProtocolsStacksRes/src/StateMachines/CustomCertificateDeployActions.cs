/*
 * Runs the steps of deploying a custom certificate to a device over REST: fetch the current
 * certificate list, then delete one stored certificate when the device's slots for that type and
 * purpose are full or otherwise upload at once, then upload the new certificate. Each step sends
 * its request through ExecuteApiAsync, which needs the HTTP connection stored by AddConnection, so
 * AddConnection must be called with an Http connection before any step runs. Each step parses the
 * reply with RestDataParser and returns the next command plus the OperationID found in the parsed
 * result. On any failure, a step records an error message on the deploy info and returns Error
 * instead of throwing.
 */
using System.Collections.Concurrent;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Stacks.Base;
using Dratavo.Connect.Protocols.Stacks.Base.Communication;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using static Dratavo.Connect.Protocols.Stacks.Base.RestCustomStateMachines;
using Dratavo.Connect.Protocols.Stacks.Rest.Certificates.CustomCertificateDeployModels;
using Dratavo.Connect.Protocols.Stacks.Rest.Utilities;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using BlushingPenguin.JsonPath;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Dratavo.Connect.Protocols.Utilities.Messages;
using Dratavo.Connect.Protocols.Utilities.PACommon.Connections;
using Dratavo.Connect.Protocols.Utilities.PACommon.PayloadParser;

namespace Dratavo.Connect.Protocols.Stacks.Rest.StateMachines;

/// <summary>
/// Derived REST certificate deploy API surface (Query -> Delete/Upload).
/// This is a class extracted from a single state machine.
/// </summary>
public class CustomCertificateDeployActions : ICustomCertificateDeployActions
{
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper<CustomCertificateDeployActions>();

    /// <summary>
    /// Used only to read the certificate list: web defaults plus case-insensitive property names,
    /// and enum values given as strings are read into the Type and Purpose enums.
    /// </summary>
    private static readonly JsonSerializerOptions EpsonJsonOptions = new(JsonSerializerDefaults.Web)
    {
        PropertyNameCaseInsensitive = true,
        Converters = { new JsonStringEnumConverter() }
    };

    /// <summary>
    /// Stays null until AddConnection receives an Http connection; ExecuteApiAsync throws
    /// InvalidOperationException while it is null.
    /// </summary>
    private RestHttpConnection HttpConnection { get; set; }

    /// <summary>
    /// Slot count per device type, purpose and certificate type. A combination not listed here
    /// yields capacity 0, which makes DeleteExistingIfFullAsync fail instead of uploading. For
    /// example, an entry with 1 slot means a single stored certificate of that kind already
    /// triggers a delete.
    /// </summary>
    private static readonly Dictionary<(string deviceType, CertificatePurpose purpose, CertificateType type), int> CapacityTable = new()
    {
        { ("epson-pic-t88v-printer", CertificatePurpose.WIRELESSLAN, CertificateType.CA), 10 },
        { ("epson-pic-t88v-printer", CertificatePurpose.WIRELESSLAN, CertificateType.CLIENT), 3 },

        { ("epson-pic-t88vii-printer", CertificatePurpose.SSLTLS, CertificateType.CA), 2 },
        { ("epson-pic-t88vii-printer", CertificatePurpose.SSLTLS, CertificateType.CLIENT), 1 },
        { ("epson-pic-t88vii-printer", CertificatePurpose.IEEE8021X, CertificateType.CA), 2 },
        { ("epson-pic-t88vii-printer", CertificatePurpose.IEEE8021X, CertificateType.CLIENT), 1 },
    };

    /// <summary>
    /// Step 1 sends the GetCertificates request. On success it returns RemoveExisting with the
    /// OperationID found by a recursive JSONPath search of the parsed result, or null if there is
    /// none.
    /// </summary>
    public async Task<(EpsonCertificateCommand nextCommand, string nextOperationId)> FetchCurrentListAsync(
        PendingCertificateDeployInfo info,
        JsonNode input)
    {
        try
        {
            Log.Debug($"State 1: Fetching list of certificates. device={info?.DeviceId}, current opid={info?.CurrentOperationId}, original opid={info?.OriginalTransactionOperationId}");

            var (getResult, getReqResp, getPayloads) =
                await ExecuteApiAsync(RequestProcessingFlag.GetCertificates, info);

            var parseState = RestDataParser.Parse(getResult.Result, getReqResp, getPayloads, out _);

            if (parseState.IsError)
            {
                // TrySetError keeps an earlier message, so the first recorded failure is the one
                // reported.
                TrySetError(info, "Failed to obtain certificate list.");
                Log.Error($"State 1: Failed to obtain certificate list. device={info?.DeviceId}, current opid={info?.CurrentOperationId}, original opid={info?.OriginalTransactionOperationId}");
                return (EpsonCertificateCommand.Error, default);
            }

            var nextOperationId = parseState.Result?.SelectToken("$..OperationID")?.ToString();
            return (EpsonCertificateCommand.RemoveExisting, nextOperationId);
        }
        catch (Exception exception)
        {
            TrySetError(info, "Fetching list of certificates failed due to unexpected error");
            Log.Error($"State 1: Failed due to unexpected exception. device={info?.DeviceId}, current opid={info?.CurrentOperationId}, original opid={info?.OriginalTransactionOperationId}", exception);
            return (EpsonCertificateCommand.Error, default);
        }
    }

    /// <summary>
    /// Step 2 counts the listed certificates whose Type and Purpose equal the deploy info's values
    /// and compares the count with the capacity table. When full, it deletes one of them and
    /// returns Success. Otherwise it uploads the new certificate right away and returns
    /// HaveFreeCapacity. Both paths also return the reply's OperationID.
    /// </summary>
    public async Task<(EpsonCertificateCommand nextCommand, string nextOperationId)> DeleteExistingIfFullAsync(
        PendingCertificateDeployInfo info,
        JsonNode input)
    {
        try
        {
            Log.Debug($"State 2: Deleting existing certificate if full. device={info?.DeviceId}, current opid={info?.CurrentOperationId}, original opid={info?.OriginalTransactionOperationId}");

            // A missing CertificateList or Certificates node gives null and ends in Error. An
            // empty array is not null; it counts as zero and leads to an upload.
            var certificateListRaw = input?["CertificateList"]?["Certificates"];
            var certificates = certificateListRaw?.Deserialize<CertificateInfo[]>(EpsonJsonOptions);

            if (certificates == null)
            {
                TrySetError(info, "Agent did not return 'Certificates' array.");
                Log.Error($"State 2: Agent did not return certificates array. device={info?.DeviceId}, current opid={info?.CurrentOperationId}, original opid={info?.OriginalTransactionOperationId}");
                return (EpsonCertificateCommand.Error, default);
            }

            // Grouping by (Type, Purpose) and taking the group equal to the info's pair keeps only
            // matching certificates. With no match the result is null, and the count below becomes
            // 0.
            var grouped = certificates
                .GroupBy(c => (c.Type, c.Purpose))
                .FirstOrDefault(g => Equals(g.Key.Type, info?.CertificateType)
                    && Equals(g.Key.Purpose, info?.CertificatePurpose))
                ?.ToList();

            int matchingCount = grouped?.Count ?? 0;

            // A missing table key gives 0, so the check below rejects every device type, purpose
            // and type combination not listed.
            var capacity = CapacityTable.TryGetValue((info.DeviceType, info.CertificatePurpose, info.CertificateType), out var c) ? c : 0;
            if (capacity <= 0)
            {
                var message = $"Capacity is not defined for device='{info.DeviceType}', purpose='{info.CertificatePurpose}', type='{info.CertificateType}'.";
                TrySetError(info, message);
                Log.Error($"State 2: {message}");
                return (EpsonCertificateCommand.Error, default);
            }

            Log.Debug($"State 2: matching count={matchingCount} (threshold={capacity}). device={info?.DeviceId}, current opid={info?.CurrentOperationId}, original opid={info?.OriginalTransactionOperationId}");

            // Example: with capacity 3, two matching certificates go to upload and three go to
            // delete.
            if (matchingCount >= capacity)
            {
                //full then delete
                var bufferCount = 1;
                // The group already holds only matching certificates, so this picks the first
                // one's Index. The delete falls back to index 1 when no index comes back.
                var existingMatching = grouped?.FirstOrDefault(x =>
                        Equals(x.Type, info?.CertificateType)
                        && Equals(x.Purpose, info?.CertificatePurpose))
                    ?.Index;

                if (existingMatching != null)
                {
                    bufferCount = existingMatching.Value;
                }

                Log.Info($"State 2: capacity full, deleting index={bufferCount}. device={info?.DeviceId}, current opid={info?.CurrentOperationId}, original opid={info?.OriginalTransactionOperationId}");

                // The delete request names the slot by the enum names of type and purpose plus the
                // numeric index.
                var requestBody = new JsonObject
                {
                    ["Type"] = info.CertificateType.ToString(),
                    ["Purpose"] = info.CertificatePurpose.ToString(),
                    ["Index"] = bufferCount
                };

                var (deleteResult, deleteReqResp, deletePayloads) =
                    await ExecuteApiAsync(RequestProcessingFlag.DeleteCertificate, info, requestBody);

                var deleteParse = RestDataParser.Parse(deleteResult.Result, deleteReqResp, deletePayloads, out _);
                if (deleteParse.IsError)
                {
                    TrySetError(info, $"Failed to remove certificate at {bufferCount}.");
                    Log.Error($"State 2: Failed because agent responded with an error. device={info?.DeviceId}, current opid={info?.CurrentOperationId}, original opid={info?.OriginalTransactionOperationId}");
                    return (EpsonCertificateCommand.Error, default);
                }

                var deleteOperationId = deleteParse.Result?.SelectToken("$..OperationID")?.ToString();
                // The new certificate has not been uploaded on this path; Success rather than
                // HaveFreeCapacity tells the caller that a delete happened.
                return (EpsonCertificateCommand.Success, deleteOperationId);
            }

            Log.Info($"State 2: capacity available, uploading new. device={info?.DeviceId}, current opid={info?.CurrentOperationId}, original opid={info?.OriginalTransactionOperationId}");

            // Sends the same state machine Data as UploadNewAsync, so the free-capacity path skips
            // the separate upload step.
            var uploadData = info?.StateMachine.Data;
            var (postResult, postReqResp, postPayloads) =
                await ExecuteApiAsync(RequestProcessingFlag.CustomCertificateDeploy, info, uploadData);

            var postParse = RestDataParser.Parse(postResult.Result, postReqResp, postPayloads, out _);
            if (postParse.IsError)
            {
                TrySetError(info, "Failed to upload a new certificate.");
                Log.Error($"State 2: Failed to upload a new certificate. device={info?.DeviceId}, current opid={info?.CurrentOperationId}, original opid={info?.OriginalTransactionOperationId}");
                return (EpsonCertificateCommand.Error, default);
            }

            var postOperationId = postParse.Result?.SelectToken("$..OperationID")?.ToString();
            return (EpsonCertificateCommand.HaveFreeCapacity, postOperationId);
        }
        catch (Exception exception)
        {
            TrySetError(info, "Deleting existing certificate / uploading failed due to unexpected error");
            Log.Error($"State 2: failed due to unexpected exception. device={info?.DeviceId}, current opid={info?.CurrentOperationId}, original opid={info?.OriginalTransactionOperationId}", exception);
            return (EpsonCertificateCommand.Error, default);
        }
    }

    /// <summary>
    /// Step 3 uploads the state machine Data as the request body and returns Success with the
    /// reply's OperationID.
    /// </summary>
    public async Task<(EpsonCertificateCommand nextCommand, string nextOperationId)> UploadNewAsync(
        PendingCertificateDeployInfo info,
        JsonNode input)
    {
        try
        {
            Log.Debug($"State 3: uploading new certificate to a device: device={info?.DeviceId}, current opid={info?.CurrentOperationId}, original opid={info?.OriginalTransactionOperationId}");

            var uploadData = info?.StateMachine.Data;
            var (postResult, postReqResp, postPayloads) =
                await ExecuteApiAsync(RequestProcessingFlag.CustomCertificateDeploy, info, uploadData);

            var parseState = RestDataParser.Parse(postResult.Result, postReqResp, postPayloads, out _);
            if (parseState.IsError)
            {
                TrySetError(info, "Failed to upload a new certificate.");
                Log.Error($"State 3: failed to upload a new certificate. device={info?.DeviceId}, current opid={info?.CurrentOperationId}, original opid={info?.OriginalTransactionOperationId}");
                return (EpsonCertificateCommand.Error, default);
            }

            var nextOperationId = parseState.Result?.SelectToken("$..OperationID")?.ToString();
            return (EpsonCertificateCommand.Success, nextOperationId);
        }
        catch (Exception exception)
        {
            TrySetError(info, "Failed to upload a new certificate due to unexpected error");
            Log.Error($"State 3: Failed due to unexpected exception. device={info?.DeviceId}, current opid={info?.CurrentOperationId}, original opid={info?.OriginalTransactionOperationId}", exception);
            return (EpsonCertificateCommand.Error, default);
        }
    }

    /// <summary>
    /// Only an Http connection is stored; other types are ignored. The cast throws
    /// InvalidCastException if an Http connection is not a RestHttpConnection.
    /// </summary>
    public void AddConnection(IConnection connection, ConnectionType type = ConnectionType.None)
    {
        if (type != ConnectionType.None && type == ConnectionType.Http)
        {
            HttpConnection = (RestHttpConnection)connection;
        }
    }

    /// <summary>
    /// Checks the deploy info and the connection, then looks up the message definition for the flag
    /// under info.ApiId and sends it. It returns the response together with the definition and
    /// device objects, because every caller passes all three to RestDataParser.Parse. Its
    /// exceptions are caught by the calling step and turned into Error.
    /// </summary>
    private async Task<(RestMessageHandler.TResult, ReqRespDefinition, List<BaseParserObject>)> ExecuteApiAsync(
        RequestProcessingFlag flag,
        PendingCertificateDeployInfo info,
        JsonNode resource = null)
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

        var restApiDef = RestStateObject.Instance.GetApiDefinitions<RestAPI>(info.ApiId);

        if (restApiDef == null || !restApiDef.TryGetMessageDef(flag, out var messageDefinition))
        {
            Log.Error($"ExecuteApiAsync: message definition not found. api={info.ApiId}, flag={flag}");
            throw new Exception($"Message definition for '{flag}' not found for ApiId='{info.ApiId}'.");
        }

        // The dummy input carries the device id and the no-caching flag for the request.
        var dummyInputs = CreateDummyInputNG(info);

        if (resource != null)
        {
            // The body is attached as the input's Resource. With no body, such as for the list
            // request, Resource is left as the dummy provides it.
            dummyInputs.Resource = resource;
        }

        // Holds the dummy input first and the device settings second; the same list is handed back
        // for parsing.
        var deviceObjects = new List<BaseParserObject>(2)
        {
            dummyInputs,
            info.Settings
        };

        // The settings are cast to RestSettings here, so settings of another type throw
        // InvalidCastException.
        var response = await HttpConnection.ExecuteRequestAsync(
            restApiDef,
            (RestSettings)info.Settings,
            messageDefinition,
            deviceObjects,
            existingPayloadStream: null);

        return (response, messageDefinition, deviceObjects);
    }

    /// <summary>
    /// Starts from InputNG.Dummy, adds the PreventPayloadAndHeaderCaching flag, and sets the device
    /// id. TryAdd leaves an existing entry for that key unchanged instead of throwing.
    /// </summary>
    private InputNG CreateDummyInputNG(PendingCertificateDeployInfo info)
    {
        var inputNg = InputNG.Dummy;

        inputNg.AdditionalBatchItems.TryAdd("PreventPayloadAndHeaderCaching", true);
        inputNg.DeviceId = info.DeviceId;

        return inputNg;
    }

    /// <summary>
    /// A null info is ignored. A message is stored only while ErrorMessage is null, empty or
    /// whitespace, so the first error set during a deploy is kept.
    /// </summary>
    private static void TrySetError(PendingCertificateDeployInfo info, string message)
    {
        if (info == null)
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(info.ErrorMessage))
        {
            info.ErrorMessage = message;
        }
    }
}
