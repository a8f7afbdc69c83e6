/*
 * Configures the REST protocol adapter's program host. It loads JSON app settings and turns them
 * into validated engine parameters through RestConfigurationInitializer. It also supplies a
 * RestValidationEngineRunner for validation mode and names the Windows service.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Dratavo.IoT.Protocols.Stacks.Base;
using Dratavo.IoT.Protocols.Utilities.PACommon;

namespace Dratavo.IoT.Protocols.Stacks.Rest
{
    internal class RestProgram : BaseProgram<IRestMainEngineParameters, RestMainEngineRunner>
    {
        protected override IConfigurationRoot LoadAppSettingsConfiguration(IHostBuilder hostBuilder)
        {
            return LoadAppSettingsConfigurationJson(hostBuilder, true);
        }

        protected override IRestMainEngineParameters ParseAndValidateAppSettingsConfiguration(IConfigurationRoot configurationFromFile)
        {
            var initializer = new RestConfigurationInitializer(configurationFromFile);
            return initializer.InitializeAndGetConfig();
        }

        protected override BaseEngineRunner CreateValidationEngineRunner(IValidationParameters validationParameters)
        {
            return new RestValidationEngineRunner(validationParameters);
        }

        /// <summary>
        /// Fixed name under which the program is registered when it runs as a Windows service.
        /// </summary>
        protected override string WindowsServiceName => "SOTICONNECTPAREST";
    }
}
