using Dratavo.Connect.Common.Clusterization;
using Dratavo.Connect.Protocols.Stacks.Base;

namespace Dratavo.Connect.Protocols.Stacks.Snmp
{
    /// <summary>
    /// Checks that every initialization action of the input file was processed and writes a valid result.
    /// </summary>
    public class SnmpValidationHandler : BaseValidationHandlerNG
    {
        public SnmpValidationHandler(string inputFilePath, string outputFilePath, string encryptionKey) : base(inputFilePath, outputFilePath, encryptionKey, SnmpStateObject.Instance)
        {
        }

        public override void FinalizeValidation()
        {
            // Zero when there is no input data or no init actions token.
            var totalInitRecords = InputFileDataToken?[InitActionsJsonToken]?.AsArray().Count ?? 0;
            // Any difference fails, whether there are more or fewer results. Example: 3 init
            // actions with 2 results fails.
            if (initializeResults.Count != totalInitRecords)
            {
                LogErrorOutputAndExit($"Failed to validate initialization messages: Unexpected number of initialization results received from PA handler (expected: {totalInitRecords}, actual: {initializeResults.Count})");
            }

            WriteToOutputFile(new ProtocolAdapterValidationResult
            {
                IsValid = true,
                ProtocolAdapterType = StateObject.PaComponentType
            });
        }
    }
}
