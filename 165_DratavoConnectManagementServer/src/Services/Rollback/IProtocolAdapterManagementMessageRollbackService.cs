using Dratavo.Connect.Protocols.Utilities.PACommon.Rollback;
using Dratavo.Connect.TransactionEngine.Communication;
using System;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.Rollback;

/// <summary>
/// Sends rollback messages to protocol adapters and handles their responses.
/// </summary>
public interface IProtocolAdapterManagementMessageRollbackService
{
	/// <summary>
	/// Process Rollback response received from PA Management in client mode.
	/// Logs error in case of rollback status failure.
	/// </summary>
	Task ProcessRollbackResponseAsync(ActionResponse actionResponse);

	/// <summary>
	/// Sends rollback message to PA.
	/// </summary>
	/// <param name="protocolAdapterId">PA Id</param>
	/// <param name="mmrInfo">Rollback info from device action response</param>
	/// <param name="responseCallback">Response callback</param>
	Task SendRollbackMessageToPaAsync(int protocolAdapterId, ManagementMessageRollbackInfo mmrInfo,
		Func<ActionResponse, Task> responseCallback = null);
}
