using Microsoft.Extensions.DependencyInjection;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Protocols.Stacks.Base;
using Dratavo.Connect.Protocols.Stacks.Base.Communication;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using Dratavo.Connect.Protocols.Utilities.PACommon.Connections;

namespace Dratavo.Connect.Protocols.Stacks.Onvif
{
	/// <summary>
	/// Runs the adapter in check mode: the initialization actions of the input file go through the ONVIF message
	/// handler, with the camera connection wired as in normal operation, and the verdict goes to the output file.
	/// </summary>
	internal class OnvifValidationEngineRunner : BaseValidationEngineRunner<IValidationParameters>
	{
		public OnvifValidationEngineRunner(IValidationParameters validationParameters) : base(validationParameters, OnvifStateObject.Instance)
		{
			// Check mode reads no settings file: the timings are the configuration defaults, copied as
			// OnvifMainEngineRunner copies the configured ones (the handler's timers need them).
			var defaults = new OnvifConfiguration();
			OnvifStateObject.Instance.AlertIntervalInMs = defaults.AlertIntervalInMs;
			OnvifStateObject.Instance.FirmwareUpdateVersionCheckIntervalInSeconds = defaults.FirmwareUpdateVersionCheckIntervalInSeconds;
			OnvifStateObject.Instance.FirmwareUpdateVersionCheckTimeoutInSeconds = defaults.FirmwareUpdateVersionCheckTimeoutInSeconds;
			OnvifStateObject.Instance.FirmwareUpdateTimeWaitBeforeCheckMs = defaults.FirmwareUpdateTimeWaitBeforeCheckMs;
			OnvifStateObject.Instance.FirmwareUploadTransportTimeoutSec = defaults.FirmwareUploadTransportTimeoutSec;
		}

		private OnvifConnection OnvifConnection { get; set; }

		protected override IMessageHandler CreateMessageHandler() => new OnvifMessageHandler();

		protected override void CreateConnectionHandlers()
		{
			base.CreateConnectionHandlers();

			// Check mode runs without the host, so the named HTTP client is registered here as OnvifProgram does.
			var services = new ServiceCollection();
			services.AddHttpClient(OnvifStateObject.OnvifHttpClientName)
				.ConfigurePrimaryHttpMessageHandler(static () => new SocketsHttpHandler
				{
					SslOptions = new() { RemoteCertificateValidationCallback = CertificateHandler.AllowAnyCertificate }
				});

			OnvifConnection = new OnvifConnection(services.BuildServiceProvider().GetRequiredService<IHttpClientFactory>());
			MessageHandler.AddConnection(OnvifConnection, ConnectionType.Onvif);
		}

		protected override void StartConnectionHandlers()
		{
			OnvifConnection.Init();
			OnvifConnection.Start();

			base.StartConnectionHandlers();
		}

		public override void Stop()
		{
			base.Stop();
			OnvifConnection.Close();
		}

		protected override IConnection CreateValidationHandler()
		{
			return new OnvifValidationHandler(ValidationParameters.ValidationModeInputFilePath, ValidationParameters.ValidationModeOutputFilePath, ValidationParameters.ValidationModeInitDataFileEncryptionKey);
		}
	}
}
