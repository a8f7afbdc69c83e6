/*
 * Hooks the MQTT adapter into the shared program host: it names the Windows service, loads
 * settings from JSON, turns them into validated MQTT engine parameters, and supplies the runner
 * used in validation mode.
 */
using Microsoft.Extensions.Configuration;
using Dratavo.IoT.Protocols.Stacks.Base;
using Dratavo.IoT.Protocols.Stacks.Mqtt.Utilities;
using Dratavo.IoT.Protocols.Utilities.PACommon;

namespace Dratavo.IoT.Protocols.Stacks.Mqtt;

internal class MqttProgram : BaseProgram<IMqttMainEngineParameters, MqttMainEngineRunner>
{
    protected override string WindowsServiceName => "SOTICONNECTPAMQTT";

    protected override IConfigurationRoot LoadAppSettingsConfiguration(Microsoft.Extensions.Hosting.IHostBuilder hostBuilder)
    {
        return LoadAppSettingsConfigurationJson(hostBuilder, true);
    }

    protected override IMqttMainEngineParameters ParseAndValidateAppSettingsConfiguration(IConfigurationRoot configurationFromFile)
    {
        // The file contents are bound through MqttConfiguration, and the initialized result serves
        // as the engine parameters.
        return new BaseConfigurationInitializer<MqttConfiguration>(configurationFromFile).InitializeAndGetConfig();
    }

    protected override BaseEngineRunner CreateValidationEngineRunner(IValidationParameters validationParameters)
    {
        return new MqttValidationEngineRunner(validationParameters);
    }
}
