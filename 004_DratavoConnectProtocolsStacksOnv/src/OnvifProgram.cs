/*
 * Starts the ONVIF service by plugging its parts into the generic BaseProgram pipeline. Settings
 * are loaded from an appsettings JSON file and then parsed and validated into an
 * OnvifConfiguration. That configuration is exposed as IOnvifMainEngineParameters, and
 * OnvifMainEngineRunner is the main runner. A separate OnvifValidationEngineRunner handles
 * validation runs. Before the base wiring runs, the host registers a named HTTP client that the
 * ONVIF code looks up by OnvifStateObject.OnvifHttpClientName.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Protocols.Stacks.Base;
using Dratavo.Connect.Protocols.Utilities.PACommon;

namespace Dratavo.Connect.Protocols.Stacks.Onvif;

class OnvifProgram : BaseProgram<IOnvifMainEngineParameters, OnvifMainEngineRunner>
{
	/// <inheritdoc />
	protected override string WindowsServiceName => "SOTICONNECTPAONVIF";

	/// <inheritdoc />
	protected override IConfigurationRoot LoadAppSettingsConfiguration(IHostBuilder hostBuilder)
	{
		return LoadAppSettingsConfigurationJson(hostBuilder, true);
	}

	/// <inheritdoc />
	protected override IOnvifMainEngineParameters ParseAndValidateAppSettingsConfiguration(IConfigurationRoot configurationFromFile)
	{
		// The object returned here must implement IOnvifMainEngineParameters, because that is this
		// method's return type.
		return new BaseConfigurationInitializer<OnvifConfiguration>(configurationFromFile).InitializeAndGetConfig();
	}

	/// <inheritdoc />
	protected override BaseEngineRunner CreateValidationEngineRunner(IValidationParameters validationParameters)
	{
		return new OnvifValidationEngineRunner(validationParameters);
	}

	/// <inheritdoc />
	protected override void ConfigureDependencyInjection(IHostBuilder hostBuilder, IOnvifMainEngineParameters configuration)
	{
		// The lambda is static, so it uses neither the configuration nor the instance; it only
		// adds the named client registration.
		hostBuilder.ConfigureServices(static options =>
		{
			// The primary handler is a SocketsHttpHandler whose TLS certificate check goes through
			// CertificateHandler.AllowAnyCertificate.
			options.AddHttpClient(OnvifStateObject.OnvifHttpClientName)
				.ConfigurePrimaryHttpMessageHandler(static () => new SocketsHttpHandler
				{
					SslOptions = new()
					{
						RemoteCertificateValidationCallback = CertificateHandler.AllowAnyCertificate
					}
				});
		});
		base.ConfigureDependencyInjection(hostBuilder, configuration);
	}
}
