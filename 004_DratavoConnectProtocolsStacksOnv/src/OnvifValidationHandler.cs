using Dratavo.Connect.Common.Clusterization;
using Dratavo.Connect.Protocols.Stacks.Base;

namespace Dratavo.Connect.Protocols.Stacks.Onvif
{
	/// <summary>
	/// Checks that every initialization action of the input file succeeded (an unreachable camera fails the check in
	/// the base handler) and writes the verdict.
	/// </summary>
	public class OnvifValidationHandler : BaseValidationHandlerNG
	{
		public OnvifValidationHandler(string inputFilePath, string outputFilePath, string encryptionKey) : base(inputFilePath, outputFilePath, encryptionKey, OnvifStateObject.Instance)
		{
		}

		public override void FinalizeValidation()
		{
			var totalInitRecords = InputFileDataToken[InitActionsJsonToken].AsArray().Count;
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
