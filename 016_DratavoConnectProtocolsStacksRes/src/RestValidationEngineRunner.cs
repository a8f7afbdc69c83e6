/*
 * Runs the REST protocol adapter in validation mode against the shared RestStateObject. Connection
 * objects are built in CreateConnectionHandlers, initialized and started in
 * StartConnectionHandlers, and closed in Stop. The first must therefore run before the other two,
 * which dereference them with the null-forgiving operator. Validation input and output go through
 * a RestValidationHandler built from the file paths and key in the validation parameters.
 */
using Dratavo.Connect.Protocols.Stacks.Base;
using Dratavo.Connect.Protocols.Stacks.Base.Communication;
using Dratavo.Connect.Protocols.Stacks.Rest.Webhook;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using Dratavo.Connect.Protocols.Utilities.PACommon.Connections;

namespace Dratavo.Connect.Protocols.Stacks.Rest;

#nullable enable

internal class RestValidationEngineRunner:BaseValidationEngineRunner<IValidationParameters>
{
    private RestHttpConnection? RestHttpConnection { get; set; }
    private WebhookReceiverHandler? WhrHandler { get; set; }
    private WhrControllerService? WhrControllerService { get; set; }
    public RestValidationEngineRunner(IValidationParameters validationParameters):base(validationParameters, RestStateObject.Instance)
    {
    }

    protected override IMessageHandler CreateMessageHandler()
    {
        return new RestMessageHandler();
    }

    protected override void CreateConnectionHandlers()
    {
        // Base connections are created first; the REST handlers below are then wired to
        // MessageHandler and TEConnection.
        base.CreateConnectionHandlers();

        RestHttpConnection = new RestHttpConnection();
        RestHttpConnection.AddListener(MessageHandler);
        MessageHandler.AddConnection(RestHttpConnection, ConnectionType.Http);

        WhrHandler = new WebhookReceiverHandler();
        WhrHandler.AddConnection(TEConnection, ConnectionType.TransactionEngine);

        // The cast holds because CreateMessageHandler returns a RestMessageHandler.
        RestMessageHandler? restMessageHandler = (RestMessageHandler)MessageHandler;
        restMessageHandler.SetWebhookReceiverHandler(WhrHandler);

        // Both the message handler and the webhook receiver handler are registered as listeners of
        // the controller service.
        WhrControllerService = new WhrControllerService();
        WhrControllerService.AddListener(MessageHandler);
        WhrControllerService.AddListener(WhrHandler);
    }

    protected override void StartConnectionHandlers()
    {
        RestHttpConnection!.Init();
        RestHttpConnection.Start();

        WhrHandler!.Init();
        WhrHandler.Start();

        WhrControllerService!.Init();
        WhrControllerService.Start();

        // The REST handlers are started before the base connections.
        base.StartConnectionHandlers();
    }

    public override void Stop()
    {
        RestHttpConnection!.Close();
        WhrHandler!.Close();
        WhrControllerService!.Close();
        base.Stop();
    }

    protected override IConnection CreateValidationHandler()
    {
        return new RestValidationHandler(
            inputFilePath: ValidationParameters.ValidationModeInputFilePath,
            outputFilePath: ValidationParameters.ValidationModeOutputFilePath,
            encryptionKey: ValidationParameters.ValidationModeInitDataFileEncryptionKey);
    }
}
