/*
 * Connects the MQTT adapter to the shared program base. It names the Windows service, loads
 * settings from a JSON app settings file, and turns them into MQTT engine parameters through a
 * configuration initializer. It also supplies the runner used in validation mode.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Dratavo.Connect.Protocols.Stacks.Base;
using Dratavo.Connect.Protocols.Utilities.PACommon;

namespace Dratavo.Connect.Protocols.Stacks.Mqtt
{
    internal class MqttProgram : BaseProgram<IMqttMainEngineParameters, MqttMainEngineRunner>
    {
        protected override string WindowsServiceName => "SOTICONNECTPAMQTT";

        protected override IConfigurationRoot LoadAppSettingsConfiguration(IHostBuilder hostBuilder)
        {
            return LoadAppSettingsConfigurationJson(hostBuilder, true);
        }

        protected override IMqttMainEngineParameters ParseAndValidateAppSettingsConfiguration(IConfigurationRoot configurationFromFile)
        {
            // The file is bound to MqttConfiguration, which is returned through the
            // IMqttMainEngineParameters interface, so the concrete configuration type must
            // implement it.
            return new BaseConfigurationInitializer<MqttConfiguration>(configurationFromFile).InitializeAndGetConfig();
        }

        protected override BaseEngineRunner CreateValidationEngineRunner(IValidationParameters validationParameters)
        {
            // Validation mode gets its own runner, built only from the validation parameters
            // rather than the parsed MQTT engine settings.
            return new MqttValidationEngineRunner(validationParameters);
        }
    }
}
