/*
 * Sets up the host for the REST adapter by overriding steps of the shared base program. It names
 * the Windows service and loads the appsettings JSON. It turns that configuration into REST engine
 * parameters, supplies a separate runner for validation runs, and adds language converters to the
 * base service registrations.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Dratavo.Connect.Protocols.Stacks.Base;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using Dratavo.PrintServer.Common.LanguageConverter;

namespace Dratavo.Connect.Protocols.Stacks.Rest
{
    /// <summary>
    /// Startup class for Rest engine
    /// </summary>
    internal class RestProgram : BaseProgram<IRestMainEngineParameters, RestMainEngineRunner>
    {
        /// <inheritdoc />
        protected override string WindowsServiceName => "SOTICONNECTPAREST";

        /// <inheritdoc />
        protected override IConfigurationRoot LoadAppSettingsConfiguration(IHostBuilder hostBuilder)
        {
            return LoadAppSettingsConfigurationJson(hostBuilder, true);
        }

        /// <inheritdoc />
        protected override IRestMainEngineParameters ParseAndValidateAppSettingsConfiguration(IConfigurationRoot configurationFromFile)
        {
            // The initializer both reads and checks the file configuration, and the returned
            // parameters are of the type later handed to ConfigureDependencyInjection.
            return new RestConfigurationInitializer(configurationFromFile).InitializeAndGetConfig();
        }

        /// <inheritdoc />
        protected override BaseEngineRunner CreateValidationEngineRunner(IValidationParameters validationParameters)
        {
            return new RestValidationEngineRunner(validationParameters);
        }

        /// <inheritdoc />
        protected override void ConfigureDependencyInjection(IHostBuilder hostBuilder, IRestMainEngineParameters configuration)
        {
            // The base registrations run first, and the language converter services below are
            // added on top of them.
            base.ConfigureDependencyInjection(hostBuilder, configuration);

            hostBuilder.ConfigureServices(services =>
            {
                // The converter setup is driven by the LanguageConverterConfig of the parsed
                // engine parameters.
                services.ConfigureLanguageConverters(configuration.LanguageConverterConfig);
            });
        }
    }
}
