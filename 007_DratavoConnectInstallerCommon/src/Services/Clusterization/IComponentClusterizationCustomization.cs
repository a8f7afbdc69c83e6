/*
 * Per-component-type hook that turns validation result text into a ProtocolAdapterValidationResult
 * and applies it to a ServiceConfig.
 */
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Clusterization;

namespace Dratavo.Connect.Installer.Common.Services.Clusterization;

public interface IComponentClusterizationCustomization
{
	ComponentType ComponentType { get; }

	ValueTask<ProtocolAdapterValidationResult> DeserializeValidateAndApplyResultsToConfig(string validationResultText,
		ServiceConfig config);
}
