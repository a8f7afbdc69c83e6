/*
 * Runs the adapter in validation mode against the shared state object, wiring one MQTT connection
 * to a JSON-RPC handler and the RPC message handler. Handlers are created first, then started, and
 * finally closed in Stop. The connection and handler properties are set only in
 * CreateConnectionHandlers, so that call must come before starting or stopping. The validation
 * itself is delegated to an MqttRpcValidationHandler built from the configured input and output
 * paths and the init-data encryption key.
 */
using Dratavo.IoT.Protocols.Stacks.Base;
using Dratavo.IoT.Protocols.Stacks.Base.Communication;
using Dratavo.IoT.Protocols.Stacks.Mqtt.Utilities;
using Dratavo.IoT.Protocols.Utilities.PACommon;

namespace Dratavo.IoT.Protocols.Stacks.MqttRpc
{
    internal class MqttRpcValidationEngineRunner : BaseValidationEngineRunner<IValidationParameters>
    {
        public MqttRpcValidationEngineRunner(IValidationParameters validationParameters) : base(validationParameters, MqttRpcStateObject.Instance)
        {
        }

        private MqttConnection? MqttConnection { get; set; }

        private JsonRpcHandler? JsonRpcHandler { get; set; }

        protected override IMessageHandler CreateMessageHandler()
        {
            return new MqttRpcMessageHandler(1);
        }

        protected override void CreateConnectionHandlers()
        {
            base.CreateConnectionHandlers();
            // The cast relies on MessageHandler having been created by CreateMessageHandler, which
            // returns an MqttRpcMessageHandler.
            var mqttRpcMessageHandler = (MqttRpcMessageHandler)MessageHandler!;
            JsonRpcHandler = new JsonRpcHandler();
            mqttRpcMessageHandler.SetJsonRpcHandler(JsonRpcHandler);
            MqttConnection = new MqttConnection(true);
            MqttConnection.AddListener(JsonRpcHandler);
            MqttConnection.AddListener(MessageHandler);
            // Besides the general listener, disconnection and reconnection events go to dedicated
            // callbacks on the same handler.
            MqttConnection.AddListener(MessageHandler, "Disconnection", mqttRpcMessageHandler.OnClientDisconnectAsync);
            MqttConnection.AddListener(MessageHandler, "Reconnection", mqttRpcMessageHandler.OnClientReconnectAsync);
            MessageHandler.AddConnection(MqttConnection, ConnectionType.Mqtt);
            JsonRpcHandler.AddConnection(MqttConnection, ConnectionType.Mqtt);
        }

        protected override void StartConnectionHandlers()
        {
            // The connection is initialized and started before the JSON-RPC handler, and both
            // start before the base handlers.
            MqttConnection!.Init();
            MqttConnection!.Start();
            JsonRpcHandler!.Init();
            JsonRpcHandler!.Start();
            base.StartConnectionHandlers();
        }

        public override void Stop()
        {
            base.Stop();
            MqttConnection!.Close();
            JsonRpcHandler!.Close();
        }

        protected override IConnection CreateValidationHandler()
        {
            return new MqttRpcValidationHandler(
                ValidationParameters!.ValidationModeInputFilePath!,
                ValidationParameters!.ValidationModeOutputFilePath!,
                ValidationParameters!.ValidationModeInitDataFileEncryptionKey);
        }
    }
}
