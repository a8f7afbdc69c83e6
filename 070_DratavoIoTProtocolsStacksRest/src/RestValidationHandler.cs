/*
 * Completes a REST validation run. After the base handler has collected initialization results,
 * FinalizeValidation checks that one result arrived for each InitActions entry in the input file.
 * It then gathers unreachable addresses per ApiId and writes a RestProtocolAdapterValidationResult
 * to the output file.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Dratavo.IoT.Common.Clusterization;
using Dratavo.IoT.Common.Json;
using Dratavo.IoT.Protocols.Stacks.Base;
using Dratavo.IoT.Protocols.Stacks.Base.ParserObjects;
using Dratavo.IoT.Protocols.Utilities.PACommon;

namespace Dratavo.IoT.Protocols.Stacks.Rest;

/// <summary>
///     Specialized validation handler for REST protocols.
/// </summary>
public class RestValidationHandler : BaseValidationHandlerNG
{
    private static readonly JsonSerializerOptions JsonSerializerOptions = JsonSerializerUtilities.DefaultOptions;

    public RestValidationHandler(string inputFilePath, string outputFilePath, string encryptionKey) : base(inputFilePath,
        outputFilePath, encryptionKey, RestStateObject.Instance)
    {
    }

    /// <summary>
    /// Allows unreachable API instances; their addresses are collected below from each success
    /// response.
    /// </summary>
    protected override bool AllowUnreachableApiInstances => true;

    public override void FinalizeValidation()
    {
        var initActions = InputFileDataToken["InitActions"] as JsonArray;
        // A missing or non-array InitActions gives null here, and Count then throws
        // NullReferenceException.
        var expectedResultCount = initActions.Count;
        
        // For example, 3 InitActions and 2 results report expected 3 and actual 2 through
        // LogErrorOutputAndExit.
        if (initializeResults.Count != expectedResultCount)
        {
            LogErrorOutputAndExit(
                $"Failed to validate initialization messages: " +
                $"Unexpected number of initialization results " +
                $"received from PA handler (expected: {expectedResultCount}, " +
                $"actual: {initializeResults.Count})");
        }

        var unreachableApiInstancesByApi = new Dictionary<string, IList<string>>();
        
        while (initializeResults.TryDequeue(out var msg))
        {
            var initializeProtocolSuccessResponse = JsonSerializer.Deserialize<InitializeProtocolSuccessResponse>(
                msg.Resource.ToString(),
                JsonSerializerOptions
            );
            
            if (initializeProtocolSuccessResponse.UnreachableApiInstanceAddresses?.Count > 0)
            {
                // Only non-empty lists are kept; if two results share an ApiId, the later one
                // overwrites the earlier.
                unreachableApiInstancesByApi[msg.ApiId] = initializeProtocolSuccessResponse.UnreachableApiInstanceAddresses;
            }
        }
        
        // IsValid is set to true unconditionally, so problems show only through the
        // unreachable-instance map.
        var restResult = new RestProtocolAdapterValidationResult()
        {
            UnreachableApiInstancesByApiIds = unreachableApiInstancesByApi,
            IsValid = true,
            ProtocolAdapterType = StateObject.PaComponentType
        };

        WriteToOutputFile(restResult);
    }
}
