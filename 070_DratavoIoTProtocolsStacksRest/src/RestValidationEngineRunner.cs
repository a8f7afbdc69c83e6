/*
 * Runs the REST adapter in validation mode. It wires a REST HTTP connection, a webhook receiver
 * handler and a webhook controller service to the RestMessageHandler. These start before the base
 * connection handlers and close before the base stop. Its validation handler is a
 * RestValidationHandler built from the input path, output path and encryption-key parameters.
 */
using Dratavo.IoT.Protocols.Stacks.Base;
using Dratavo.IoT.Protocols.Stacks.Base.Communication;
using Dratavo.IoT.Protocols.Stacks.Rest.Webhook;
using Dratavo.IoT.Protocols.Utilities.PACommon;

namespace Dratavo.IoT.Protocols.Stacks.Rest;

/// <summary>
///     A validation mode engine runner for the REST protocol.
/// </summary>
internal class RestValidationEngineRunner :
    BaseValidationEngineRunner<IValidationParameters>
{
    public RestValidationEngineRunner(IValidationParameters validationParameters) : base(validationParameters,
        RestStateObject.Instance)
    {
    }

    private RestHttpConnection RestHttpConnection { get; set; }

    private WebhookReceiverHandler WhrHandler { get; set; }

    private WhrControllerService WhrControllerService { get; set; }

    /// <inheritdoc cref="BaseValidationEngineRunner{TValidationParameters}.CreateMessageHandler" />
    protected override IMessageHandler CreateMessageHandler()
    {
        return new RestMessageHandler();
    }

    /// <inheritdoc cref="BaseEngineRunner.CreateConnectionHandlers" />
    protected override void CreateConnectionHandlers()
    {
        // Base setup runs first; the wiring below reads MessageHandler and TEConnection.
        base.CreateConnectionHandlers();

        RestHttpConnection = new RestHttpConnection();
        // The HTTP connection both notifies the message handler as a listener and is registered
        // with it as the MessageServer connection, so messages flow in both directions between
        // them.
        RestHttpConnection.AddListener(MessageHandler);
        MessageHandler.AddConnection(RestHttpConnection, ConnectionType.MessageServer);

        WhrHandler = new WebhookReceiverHandler();
        // The webhook receiver handler is given the TE connection as its Translation connection.
        WhrHandler.AddConnection(TEConnection, ConnectionType.Translation);
        ((RestMessageHandler)MessageHandler).SetWebhookReceiverHandler(WhrHandler);

        WhrControllerService = new WhrControllerService();
        WhrControllerService.AddListener(MessageHandler);
        // Both the message handler and the webhook receiver handler listen to the controller
        // service.
        WhrControllerService.AddListener(WhrHandler);
    }

    protected override void StartConnectionHandlers()
    {
        RestHttpConnection.Init();
        RestHttpConnection.Start();

        WhrHandler.Init();
        WhrHandler.Start();

        WhrControllerService.Init();
        WhrControllerService.Start();

        base.StartConnectionHandlers();
    }

    public override void Stop()
    {
        RestHttpConnection.Close();
        WhrHandler.Close();
        WhrControllerService.Close();
        base.Stop();
    }

    protected override IConnection CreateValidationHandler()
    {
        return new RestValidationHandler(
            ValidationParameters.ValidationModeInputFilePath,
            ValidationParameters.ValidationModeOutputFilePath,
            ValidationParameters.ValidationModeInitDataFileEncryptionKey);
    }
}
