/*
 * Sets up and runs the MQTT RPC engine on top of the base runner. Run first copies the fallback
 * tenant, new-device settings and cluster weight into the shared state object. The overridden
 * hooks then create the message handler and build one MQTT connection that feeds both the JSON-RPC
 * handler and the message handler. They also start these components, and Stop closes them.
 */
using Dratavo.IoT.Protocols.Stacks.Base;
using Dratavo.IoT.Protocols.Stacks.Base.Communication;
using Dratavo.IoT.Protocols.Stacks.Mqtt.Utilities;

namespace Dratavo.IoT.Protocols.Stacks.MqttRpc
{
    internal class MqttRpcMainEngineRunner : BaseMainEngineRunner<IMqttRpcMainEngineParameters>
    {
        public MqttRpcMainEngineRunner(IMqttRpcMainEngineParameters mainEngineParameters)
            : base(mainEngineParameters, MqttRpcStateObject.Instance)
        {
        }

        private MqttConnection MqttConnection { get; set; }
        private JsonRpcHandler JsonRpcHandler { get; set; }

        public override void Run()
        {
            // These values are set before base.Run, so the shared state already holds them when
            // the base run begins.
            MqttRpcStateObject.Instance.FallbackTenantId = MainEngineParameters.FallbackTenantId;
            MqttRpcStateObject.Instance.NewDeviceSettings = MainEngineParameters.NewDeviceSettings;
            MqttRpcStateObject.Instance.ClusterPaWeight = MainEngineParameters.ClusterPaWeight;
            base.Run();
        }

        protected override IMessageHandler CreateMessageHandler()
        {
            return new MqttRpcMessageHandler(MainEngineParameters.NumRetainedMsgProcessingTasks);
        }

        protected override void CreateConnectionHandlers()
        {
            base.CreateConnectionHandlers();

            // This cast works only while MessageHandler is an MqttRpcMessageHandler, which is the
            // type CreateMessageHandler returns.
            var mqttRpcMessageHandler = (MqttRpcMessageHandler)MessageHandler;
            JsonRpcHandler = new JsonRpcHandler();
            mqttRpcMessageHandler.SetJsonRpcHandler(JsonRpcHandler);
            MqttConnection = new MqttConnection(MainEngineParameters.UseStrictMqttClientRemoteCertValidation);
            MqttConnection.AddListener(JsonRpcHandler);
            MqttConnection.AddListener(MessageHandler);
            // Disconnection and reconnection events go to dedicated handler methods instead of the
            // general listener.
            MqttConnection.AddListener(MessageHandler, "Disconnection", mqttRpcMessageHandler.OnClientDisconnectAsync);
            MqttConnection.AddListener(MessageHandler, "Reconnection", mqttRpcMessageHandler.OnClientReconnectAsync);
            MessageHandler.AddConnection(MqttConnection, ConnectionType.Outgoing);
            JsonRpcHandler.AddConnection(MqttConnection, ConnectionType.Outgoing);
        }

        protected override void StartConnectionHandlers()
        {
            // The connection is initialised and started before the JSON-RPC handler, and both
            // start before the base handlers.
            MqttConnection.Init();
            MqttConnection.Start();
            JsonRpcHandler.Init();
            JsonRpcHandler.Start();
            base.StartConnectionHandlers();
        }

        public override void Stop()
        {
            // Shutdown follows the same order as startup: first the connection, then the JSON-RPC
            // handler, then the base.
            MqttConnection.Close();
            JsonRpcHandler.Close();
            base.Stop();
        }
    }
}
