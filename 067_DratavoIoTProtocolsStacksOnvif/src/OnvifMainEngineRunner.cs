/*
 * Wires the ONVIF stack into the shared engine lifecycle. The constructor copies the keep-alive
 * and firmware timing parameters into the singleton OnvifStateObject. The connection overrides
 * create one OnvifConnection and register it with the message handler as the HTTP connection.
 */
using System.Net.Http;

using Dratavo.IoT.Protocols.Stacks.Base;
using Dratavo.IoT.Protocols.Stacks.Base.Communication;

namespace Dratavo.IoT.Protocols.Stacks.Onvif
{
    internal class OnvifMainEngineRunner : BaseMainEngineRunner<IOnvifMainEngineParameters>
    {
        public OnvifMainEngineRunner(IHttpClientFactory httpClientFactory, IOnvifMainEngineParameters mainEngineParameters)
            : base(mainEngineParameters, OnvifStateObject.Instance)
        {
            HttpClientFactory = httpClientFactory;
            // These values are written to the process-wide singleton, so constructing a second
            // runner overwrites them.
            OnvifStateObject.Instance.AlertIntervalInMs = mainEngineParameters.AlertIntervalInMs;
            OnvifStateObject.Instance.FirmwareUpdateVersionCheckIntervalInSeconds = MainEngineParameters.FirmwareUpdateVersionCheckIntervalInSeconds;
            OnvifStateObject.Instance.FirmwareUpdateVersionCheckTimeoutInSeconds = MainEngineParameters.FirmwareUpdateVersionCheckTimeoutInSeconds;
            OnvifStateObject.Instance.FirmwareUpdateTimeWaitBeforeCheckMs = MainEngineParameters.FirmwareUpdateTimeWaitBeforeCheckMs;
            OnvifStateObject.Instance.FirmwareUploadTransportTimeoutSec = MainEngineParameters.FirmwareUploadTransportTimeoutSec;
        }

        private IHttpClientFactory HttpClientFactory { get; }
        private OnvifConnection OnvifConnection { get; set; }

        public override void Run()
        {
            base.Run();
        }
        
        protected override IMessageHandler CreateMessageHandler()
        {
            return new OnvifMessageHandler();
        }

        /// <summary>
        /// StartConnectionHandlers uses the connection created here, so it must run after this
        /// method or it will hit a null OnvifConnection.
        /// </summary>
        protected override void CreateConnectionHandlers()
        {
            base.CreateConnectionHandlers();
            OnvifConnection = new OnvifConnection(HttpClientFactory);
            MessageHandler.AddConnection(OnvifConnection, ConnectionType.Http);
        }

        protected override void StartConnectionHandlers()
        {
            // The ONVIF connection is started before the base handlers, although both of its calls
            // do nothing.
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
