/*
 * Runs the MQTT-RPC engine on the shared base runner. It copies settings onto the process-wide
 * MqttRpcStateObject before the base run starts and builds the message handler with the configured
 * retained-message task count. It then wires one MQTT connection to that handler and to a JSON-RPC
 * handler. The message handler also listens for the connection's disconnect and reconnect events,
 * and both handlers are registered to use the same connection.
 */
using Microsoft.FeatureManagement;
using Dratavo.Connect.Protocols.Stacks.Base;
using Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities;
using Dratavo.Connect.Protocols.Utilities.PACommon.Connections;
using Dratavo.Connect.Protocols.Stacks.Base.Communication;

namespace Dratavo.Connect.Protocols.Stacks.MqttRpc
{
    internal class MqttRpcMainEngineRunner : BaseMainEngineRunner<IMqttRpcMainEngineParameters>
    {
        public MqttRpcMainEngineRunner(IMqttRpcMainEngineParameters mainEngineParameters, IFeatureManagerSnapshot featureManager)
            : base(mainEngineParameters, MqttRpcStateObject.Instance, featureManager)
        {
            //no-op
        }

        private MqttConnection? MqttConnection { get; set; }

        private JsonRpcHandler? JsonRpcHandler { get; set; }

        public override async Task RunAsync()
        {
            // Set on the singleton before base.RunAsync, which is the same instance the
            // constructor hands to the base class.
            MqttRpcStateObject.Instance.FallbackTenantId = MainEngineParameters.FallbackTenantId;
            MqttRpcStateObject.Instance.NewDeviceSettings = MainEngineParameters.NewDeviceSettings;
            MqttRpcStateObject.Instance.ClusterPaWeight = MainEngineParameters.ClusterPaWeight;
            MqttRpcStateObject.Instance.MaxPrintEventRawDataSizeKb = MainEngineParameters.MaxPrintEventRawDataSizeKb;
            await base.RunAsync();
        }

        protected override IMessageHandler CreateMessageHandler()
        {
            return new MqttRpcMessageHandler(MainEngineParameters.NumRetainedMsgProcessingTasks);
        }

        protected override void CreateConnectionHandlers()
        {
            base.CreateConnectionHandlers();
            // The cast relies on MessageHandler being the MqttRpcMessageHandler built by
            // CreateMessageHandler; any other type throws InvalidCastException.
            var mqttRpcMessageHandler = (MqttRpcMessageHandler)MessageHandler;
            JsonRpcHandler = new JsonRpcHandler();
            mqttRpcMessageHandler.SetJsonRpcHandler(JsonRpcHandler);
            MqttConnection = new MqttConnection(MainEngineParameters.UseStrictMqttClientRemoteCertValidation);
            MqttConnection.AddListener(JsonRpcHandler);
            MqttConnection.AddListener(MessageHandler);
            MqttConnection.AddListener(MessageHandler, "Disconnection", mqttRpcMessageHandler.OnClientDisconnectAsync);
            MqttConnection.AddListener(MessageHandler, "Reconnection", mqttRpcMessageHandler.OnClientReconnectAsync);

            MessageHandler.AddConnection(MqttConnection, ConnectionType.Mqtt);
            JsonRpcHandler.AddConnection(MqttConnection, ConnectionType.Mqtt);
        }

        protected override void StartConnectionHandlers()
        {
            // These properties are set only in CreateConnectionHandlers, so this method and Stop
            // throw NullReferenceException if it has not run. The connection starts before the
            // JSON-RPC handler and before the base handlers.
            MqttConnection!.Init();
            MqttConnection.Start();
            JsonRpcHandler!.Init();
            JsonRpcHandler.Start();
            base.StartConnectionHandlers();
        }

        public override void Stop()
        {
            MqttConnection!.Close();
            JsonRpcHandler!.Close();
            base.Stop();
        }
    }
}
