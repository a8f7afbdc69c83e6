/*
 * Runs the adapter in validation mode. It builds an RPC message handler, an MQTT connection and a
 * JSON-RPC handler, links them as listeners, and starts them. It gives the base a validation
 * handler that reads the input file and writes the result file. CreateConnectionHandlers must run
 * before StartConnectionHandlers and Stop, because it assigns the fields they use.
 */
using Dratavo.Connect.Protocols.Stacks.Base;
using Dratavo.Connect.Protocols.Stacks.Base.Communication;
using Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using Dratavo.Connect.Protocols.Utilities.PACommon.Connections;

namespace Dratavo.Connect.Protocols.Stacks.MqttRpc
{
    internal class MqttRpcValidationEngineRunner : BaseValidationEngineRunner<IValidationParameters>
    {
        public MqttRpcValidationEngineRunner(IValidationParameters validationParameters)
            : base(validationParameters, MqttRpcStateObject.Instance)
        {
        }

        private MqttConnection MqttConnection { get; set; }
        private JsonRpcHandler JsonRpcHandler { get; set; }


        protected override IMessageHandler CreateMessageHandler()
        {
            return new MqttRpcMessageHandler(1);
        }

        protected override void CreateConnectionHandlers()
        {
            base.CreateConnectionHandlers();

            // The cast throws unless MessageHandler is an MqttRpcMessageHandler, which
            // CreateMessageHandler above returns.
            var messageHandler = (MqttRpcMessageHandler)MessageHandler;

            JsonRpcHandler = new JsonRpcHandler();
            messageHandler.SetJsonRpcHandler(JsonRpcHandler);

            MqttConnection = new MqttConnection(false);
            MqttConnection.AddListener(JsonRpcHandler);
            MqttConnection.AddListener(MessageHandler); //listening to the generic message and connection/disconnection events which are received by the connection
            // Named listeners route disconnection and reconnection events to the handler's own
            // callbacks.
            MqttConnection.AddListener(MessageHandler, "Disconnection", messageHandler.OnClientDisconnectAsync);
            MqttConnection.AddListener(MessageHandler, "Reconnection", messageHandler.OnClientReconnectAsync);

            // Registers the one MQTT connection with both handlers under the Mqtt type.
            MessageHandler.AddConnection(MqttConnection, ConnectionType.Mqtt);
            JsonRpcHandler.AddConnection(MqttConnection, ConnectionType.Mqtt);
        }

        protected override void StartConnectionHandlers()
        {
            // The connection is initialised and started before the JSON-RPC handler, and both
            // start before the base starts its own handlers.
            MqttConnection.Init();
            MqttConnection.Start();

            JsonRpcHandler.Init();
            JsonRpcHandler.Start();

            base.StartConnectionHandlers();
        }

        public override void Stop()
        {
            base.Stop();

            // Closes the connection and JSON-RPC handler only after the base has stopped.
            MqttConnection.Close();
            JsonRpcHandler.Close();
        }

        protected override IConnection CreateValidationHandler()
        {
            return new MqttRpcValidationHandler(
                ValidationParameters.ValidationModeInputFilePath,
                ValidationParameters.ValidationModeOutputFilePath,
                ValidationParameters.ValidationModeInitDataFileEncryptionKey);
        }
    }
}
