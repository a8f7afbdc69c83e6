using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Dratavo.Connect.Protocols.Stacks.Base;
using Dratavo.Connect.Protocols.Utilities.PACommon;

namespace Dratavo.Connect.Protocols.Stacks.Snmp
{
    /// <summary>
    /// Hooks the SNMP settings type and runners into the shared host startup.
    /// </summary>
    internal class SnmpProgram : BaseProgram<ISnmpMainEngineParameters, SnmpMainEngineRunner>
    {
        /// <summary>
        /// The shared host startup registers the Windows service under this name.
        /// </summary>
        protected override string WindowsServiceName => "SOTICONNECTPASNMP";

        protected override IConfigurationRoot LoadAppSettingsConfiguration(IHostBuilder hostBuilder)
        {
            // Loading of the JSON appsettings is left to the base; the meaning of the flag lives
            // there.
            return LoadAppSettingsConfigurationJson(hostBuilder, true);
        }

        protected override ISnmpMainEngineParameters ParseAndValidateAppSettingsConfiguration(IConfigurationRoot configurationFromFile)
        {
            // The SNMP settings type is read and checked by the shared initializer.
            return new BaseConfigurationInitializer<SnmpConfiguration>(configurationFromFile).InitializeAndGetConfig();
        }

        protected override BaseEngineRunner CreateValidationEngineRunner(IValidationParameters validationParameters)
        {
            // Validation mode is built from the validation parameters, not from the appsettings
            // ones.
            return new SnmpValidationEngineRunner(validationParameters);
        }
    }
}
