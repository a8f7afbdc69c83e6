using Dratavo.IoT.Protocols.Utilities.PACommon.Rollback;
using Dratavo.IoT.TransactionEngine.Communication;
namespace Dratavo.IoT.ManagementServer.Services.Rollback;

/// <summary>
/// Service that can process rollback responses from Protocol Adapters.
/// </summary>
public interface IProtocolAdapterManagementMessageRollbackService
{
    /// <summary>
    /// Processes a response from a Protocol Adapter to a Rollback Management Message request.
    /// </summary>
    /// <param name="actionResponse">The e2e response received from the Protocol Adapter.</param>
    Task ProcessRollbackResponseAsync(ActionResponse actionResponse);

    /// <summary>
    /// Sends a Rollback request to a Protocol Adapter that should perform the specified rollback function.
    /// </summary>
    /// <param name="protocolAdapterId">The ID of the Protocol Adapter to send the rollback message to.</param>
    /// <param name="mmrInfo">The details of the rollback to perform.</param>
    /// <param name="responseCallback">A callback that can be invoked when a response is received; it will be receive the original response.</param> 
    Task SendRollbackMessageToPaAsync(int protocolAdapterId, ManagementMessageRollbackInfo mmrInfo, Func<ActionResponse, Task> responseCallback = null);
}
