/*
 * Wires the MQTT RPC adapter into the shared program base. It names the Windows service and loads
 * JSON app settings. It parses those settings into the adapter's configuration type and supplies
 * the runner used in validation mode.
 */
using Dratavo.Connect.Protocols.Stacks.Base;
using Dratavo.Connect.Protocols.Utilities.PACommon;

namespace Dratavo.Connect.Protocols.Stacks.MqttRpc
{
    internal class MqttRpcProgram : BaseProgram<IMqttRpcMainEngineParameters, MqttRpcMainEngineRunner>
    {
        protected override string WindowsServiceName
        {
            get
            {
                return "SOTICONNECTPAMQTTRPC";
            }
        }

        protected override Microsoft.Extensions.Configuration.IConfigurationRoot LoadAppSettingsConfiguration(Microsoft.Extensions.Hosting.IHostBuilder hostBuilder)
        {
            // Passes loadFromProgramData as true, so the base loader reads from its program-data
            // location.
            return LoadAppSettingsConfigurationJson(hostBuilder, loadFromProgramData: true);
        }

        protected override IMqttRpcMainEngineParameters ParseAndValidateAppSettingsConfiguration(Microsoft.Extensions.Configuration.IConfigurationRoot configurationFromFile)
        {
            // Builds MqttRpcConfiguration from the file contents. That type must implement
            // IMqttRpcMainEngineParameters for this return to compile.
            return new BaseConfigurationInitializer<MqttRpcConfiguration>(configurationFromFile)
                .InitializeAndGetConfig();
        }

        protected override BaseEngineRunner CreateValidationEngineRunner(IValidationParameters validationParameters)
        {
            return new MqttRpcValidationEngineRunner(validationParameters);
        }
    }
}
