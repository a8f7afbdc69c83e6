/*
 * Plugs the MQTT RPC adapter into the shared program host. It names the Windows service and loads
 * JSON app settings. It turns those settings into engine parameters through the base configuration
 * initializer, and it supplies the runner used in validation mode.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Dratavo.IoT.Protocols.Stacks.Base;
using Dratavo.IoT.Protocols.Utilities.PACommon;

namespace Dratavo.IoT.Protocols.Stacks.MqttRpc
{
    internal class MqttRpcProgram : BaseProgram<IMqttRpcMainEngineParameters, MqttRpcMainEngineRunner>
    {
        protected override string WindowsServiceName => "SOTICONNECTPAMQTTRPC";

        protected override IConfigurationRoot LoadAppSettingsConfiguration(IHostBuilder hostBuilder)
        {
            return LoadAppSettingsConfigurationJson(hostBuilder, true);
        }

        protected override IMqttRpcMainEngineParameters ParseAndValidateAppSettingsConfiguration(IConfigurationRoot configurationFromFile)
        {
            // The file is bound to MqttRpcConfiguration, and the initializer's result must satisfy
            // IMqttRpcMainEngineParameters to be returned here.
            return new BaseConfigurationInitializer<MqttRpcConfiguration>(configurationFromFile).InitializeAndGetConfig();
        }

        protected override BaseEngineRunner CreateValidationEngineRunner(IValidationParameters validationParameters)
        {
            return new MqttRpcValidationEngineRunner(validationParameters);
        }
    }
}
