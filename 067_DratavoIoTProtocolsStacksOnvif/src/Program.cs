/*
 * Hosts the ONVIF adapter. It loads the JSON app settings and turns them into ONVIF engine
 * parameters through the OnvifConfiguration initializer. It then adds a named HTTP client before
 * the base program registers its own services. OnvifMainEngineRunner is the runner type that
 * parameterizes the base program.
 */
namespace Dratavo.IoT.Protocols.Stacks.Onvif
{
    using System.Net.Http;
    using System.Net.Security;
    using System.Security.Cryptography.X509Certificates;

    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.Hosting;

    using Dratavo.IoT.Protocols.Stacks.Base;
    using Dratavo.IoT.Protocols.Utilities.PACommon;

    internal class OnvifProgram : BaseProgram<IOnvifMainEngineParameters, OnvifMainEngineRunner>
    {
        protected override string WindowsServiceName => "SOTICONNECTPAONVIF";

        protected override IOnvifMainEngineParameters ParseAndValidateAppSettingsConfiguration(IConfigurationRoot configurationFromFile)
        {
            return new BaseConfigurationInitializer<OnvifConfiguration>(configurationFromFile).InitializeAndGetConfig();
        }

        protected override void ConfigureDependencyInjection(IHostBuilder hostBuilder, IOnvifMainEngineParameters configuration)
        {
            hostBuilder.ConfigureServices(options =>
            {
                // The client is registered under the shared constant name, so code that asks the
                // HTTP client factory for this name gets a SocketsHttpHandler built by this
                // lambda.
                options.AddHttpClient(OnvifStateObject.OnvifHttpClientName)
                    .ConfigurePrimaryHttpMessageHandler(() => new SocketsHttpHandler()
                    {
                        SslOptions = new SslClientAuthenticationOptions
                        {
                            RemoteCertificateValidationCallback = (sender, certificate, chain, errors) => true
                        }
                    });
            });

            // The base registrations run after the named client has been added to the same host
            // builder.
            base.ConfigureDependencyInjection(hostBuilder, configuration);
        }

        protected override IConfigurationRoot LoadAppSettingsConfiguration(IHostBuilder hostBuilder)
        {
            return LoadAppSettingsConfigurationJson(hostBuilder, true);
        }
    }
}
