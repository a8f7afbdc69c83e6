/*
 * Runs the MQTT adapter in validation mode. It builds an MQTT message handler and wires a single
 * MQTT connection to it, including disconnect and reconnect callbacks. It also provides a
 * validation handler that reads input from, and writes results to, files. The connection is
 * created in CreateConnectionHandlers and must exist before StartConnectionHandlers or Stop touch
 * it.
 */
using Dratavo.Connect.Protocols.Stacks.Base;
using Dratavo.Connect.Protocols.Stacks.Base.Communication;
using Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using Dratavo.Connect.Protocols.Utilities.PACommon.Connections;

namespace Dratavo.Connect.Protocols.Stacks.Mqtt
{
    internal class MqttValidationEngineRunner : BaseValidationEngineRunner<IValidationParameters>
    {
        public MqttValidationEngineRunner(IValidationParameters validationParameters) : base(validationParameters, MqttStateObject.Instance)
        {
        }

        private MqttConnection MqttConnection { get; set; }

        protected override IMessageHandler CreateMessageHandler() => new MqttMessageHandler(20, 1);

        protected override void CreateConnectionHandlers()
        {
            base.CreateConnectionHandlers();

            // Assumes MessageHandler is the MqttMessageHandler made by CreateMessageHandler; any
            // other handler type throws InvalidCastException here.
            var mqttMessageHandler = (MqttMessageHandler)MessageHandler;

            MqttConnection = new MqttConnection(true);
            // Registers the handler once for general traffic, then again for the named
            // Disconnection and Reconnection events with their dedicated callbacks.
            MqttConnection.AddListener(MessageHandler);
            MqttConnection.AddListener(MessageHandler, "Disconnection", mqttMessageHandler.OnClientDisconnectAsync);
            MqttConnection.AddListener(MessageHandler, "Reconnection", mqttMessageHandler.OnClientReconnectAsync);

            MessageHandler.AddConnection(MqttConnection, ConnectionType.Mqtt);
        }

        protected override void StartConnectionHandlers()
        {
            // The connection is initialized before it starts, and it starts before the base
            // handlers do.
            MqttConnection.Init();
            MqttConnection.Start();

            base.StartConnectionHandlers();
        }

        public override void Stop()
        {
            base.Stop();
            // Closed only after the base has stopped its own parts.
            MqttConnection.Close();
        }

        protected override IConnection CreateValidationHandler()
        {
            return new MqttValidationHandler(ValidationParameters.ValidationModeInputFilePath, ValidationParameters.ValidationModeOutputFilePath, ValidationParameters.ValidationModeInitDataFileEncryptionKey);
        }
    }
}
