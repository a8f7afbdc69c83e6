/*
 * Runs the adapter in validation mode over an MQTT server connection: it builds an MQTT message
 * handler, attaches a server-side connection to it, starts that connection before the shared
 * start-up and closes it after the shared stop. Results come from an MqttValidationHandler built
 * from the paths and key in the validation parameters.
 */
using Dratavo.IoT.Protocols.Stacks.Base;
using Dratavo.IoT.Protocols.Stacks.Base.Communication;
using Dratavo.IoT.Protocols.Stacks.Mqtt.Utilities;
using Dratavo.IoT.Protocols.Utilities.PACommon;

namespace Dratavo.IoT.Protocols.Stacks.Mqtt;

internal class MqttValidationEngineRunner(IValidationParameters validationParameters)
    : BaseValidationEngineRunner<IValidationParameters>(validationParameters, MqttStateObject.Instance)
{
    /// <summary>
    /// Stays null until CreateConnectionHandlers runs, so starting and stopping rely on that call
    /// coming first.
    /// </summary>
    private MqttConnection MqttConnection { get; set; } = null!;

    protected override IMessageHandler CreateMessageHandler()
    {
        return new MqttMessageHandler(20, 1);
    }

    protected override void CreateConnectionHandlers()
    {
        base.CreateConnectionHandlers();

        // The cast needs the handler made in CreateMessageHandler; Disconnection and Reconnection
        // events are routed to its own callbacks.
        var messageHandler = (MqttMessageHandler)MessageHandler;
        MqttConnection = new MqttConnection(isServer: true);
        MqttConnection.AddListener(MessageHandler);
        MqttConnection.AddListener(MessageHandler, "Disconnection", messageHandler.OnClientDisconnectAsync);
        MqttConnection.AddListener(MessageHandler, "Reconnection", messageHandler.OnClientReconnectAsync);
        MessageHandler.AddConnection(MqttConnection, ConnectionType.Server);
    }

    protected override void StartConnectionHandlers()
    {
        MqttConnection.Init();
        MqttConnection.Start();
        base.StartConnectionHandlers();
    }

    public override void Stop()
    {
        base.Stop();
        MqttConnection.Close();
    }

    protected override IConnection CreateValidationHandler()
    {
        return new MqttValidationHandler(ValidationParameters.ValidationModeInputFilePath, ValidationParameters.ValidationModeOutputFilePath, ValidationParameters.ValidationModeInitDataFileEncryptionKey);
    }
}
