/*
 * Finishes a REST validation run by checking that one initialization result arrived for each
 * InitActions entry in the input file. It then writes a valid result that lists unreachable API
 * instance addresses by API id.
 */
using System.Text.Json;
using Dratavo.Connect.Common.Clusterization;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Protocols.Stacks.Base;
using Dratavo.Connect.Protocols.Utilities.PACommon;

namespace Dratavo.Connect.Protocols.Stacks.Rest;

public class RestValidationHandler : BaseValidationHandlerNG
{
    private static readonly JsonSerializerOptions JsonSerializerOptions = JsonSerializerUtilities.DefaultOptions;

    public RestValidationHandler(string inputFilePath, string outputFilePath, string encryptionKey) :
        base(inputFilePath, outputFilePath, encryptionKey, RestStateObject.Instance)
    {
    }

    /// <summary>
    /// Unreachable API instances don't fail validation here; FinalizeValidation reports them
    /// instead.
    /// </summary>
    protected override bool AllowUnreachableApiInstances => true;

    public override void FinalizeValidation()
    {
        // assert all init messages were processed
        var initActions = InputFileDataToken["InitActions"].AsArray();
        var totalInitRecords = initActions.Count;
        // For example, three InitActions entries with two queued results trigger
        // LogErrorOutputAndExit with expected 3 and actual 2.
        if (initializeResults.Count != totalInitRecords)
        {
            LogErrorOutputAndExit($"Failed to validate initialization messages: Unexpected number of initialization results received from PA handler (expected: {totalInitRecords}, actual: {initializeResults.Count})");
        }

        var unreachableApisInstanceIds_ = new Dictionary<string, IList<string>>();
        // Draining leaves the queue empty; results without unreachable addresses add nothing, and
        // a later result for the same ApiId replaces an earlier one.
        while (initializeResults.TryDequeue(out var input))
        {
            var initializeProtocolResponse = JsonSerializer.Deserialize<InitializeProtocolSuccessResponse>(input.Resource.ToString(), JsonSerializerOptions)!;
            if (initializeProtocolResponse.UnreachableApiInstanceAddresses?.Count > 0)
            {
                unreachableApisInstanceIds_[input.ApiId] = initializeProtocolResponse.UnreachableApiInstanceAddresses;
            }
        }

        var validationResultMesage = new RestProtocolAdapterValidationResult
        {
            IsValid = true,
            ProtocolAdapterType = StateObject.PaComponentType,
            UnreachableApiInstancesByApiIds = unreachableApisInstanceIds_
        };

        WriteToOutputFile(validationResultMesage);
    }
}
