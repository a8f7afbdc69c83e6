/*
 * Wires the ONVIF stack into the shared engine. The constructor copies the timing parameters into
 * the singleton OnvifStateObject.Instance, which is also passed to the base runner. The connection
 * hooks create, register and start one OnvifConnection. That property stays null until
 * CreateConnectionHandlers runs, so StartConnectionHandlers depends on being called after it.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.FeatureManagement;
using Dratavo.Connect.Common.Logging;

using Dratavo.Connect.Protocols.Stacks.Base;
using Dratavo.Connect.Protocols.Stacks.Base.Communication;
using Dratavo.Connect.Protocols.Utilities.PACommon.Connections;

namespace Dratavo.Connect.Protocols.Stacks.Onvif
{
	internal class OnvifMainEngineRunner : BaseMainEngineRunner<IOnvifMainEngineParameters>
	{
		public OnvifMainEngineRunner(IHttpClientFactory httpClientFactory, IOnvifMainEngineParameters mainEngineParameters, IFeatureManagerSnapshot featureManagerSnapshot) :
			base(mainEngineParameters, OnvifStateObject.Instance, featureManagerSnapshot)
		{
			HttpClientFactory = httpClientFactory;

			// These int values are copied once at construction, so later changes to the parameters
			// object do not reach the shared state object.
			OnvifStateObject.Instance.AlertIntervalInMs = mainEngineParameters.AlertIntervalInMs;
			OnvifStateObject.Instance.FirmwareUpdateVersionCheckIntervalInSeconds = MainEngineParameters.FirmwareUpdateVersionCheckIntervalInSeconds;
			OnvifStateObject.Instance.FirmwareUpdateVersionCheckTimeoutInSeconds = MainEngineParameters.FirmwareUpdateVersionCheckTimeoutInSeconds;
			OnvifStateObject.Instance.FirmwareUpdateTimeWaitBeforeCheckMs = MainEngineParameters.FirmwareUpdateTimeWaitBeforeCheckMs;
			OnvifStateObject.Instance.FirmwareUploadTransportTimeoutSec = MainEngineParameters.FirmwareUploadTransportTimeoutSec;
		}

		private IHttpClientFactory HttpClientFactory { get; }
		private OnvifConnection OnvifConnection { get; set; }

		public override async Task RunAsync()
		{
			await base.RunAsync();
		}

		protected override IMessageHandler CreateMessageHandler()
		{
			return new OnvifMessageHandler();
		}

		protected override void CreateConnectionHandlers()
		{
			base.CreateConnectionHandlers();
			OnvifConnection = new OnvifConnection(HttpClientFactory);
			MessageHandler.AddConnection(OnvifConnection, ConnectionType.Onvif);
		}

		protected override void StartConnectionHandlers()
		{
			// Init and Start run before the base start, although both are empty in
			// OnvifConnection.
			OnvifConnection.Init();
			OnvifConnection.Start();

			base.StartConnectionHandlers();
		}

		public override void Stop()
		{
			base.Stop();
		}
	}
}
