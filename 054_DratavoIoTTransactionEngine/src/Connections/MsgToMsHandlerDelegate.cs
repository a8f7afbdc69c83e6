using Dratavo.IoT.TransactionEngine.Communication;

namespace Dratavo.IoT.TransactionEngine.Connections
{
    /// <summary>
    /// Handles a message that is to be sent to the Management Server
    /// </summary>
    /// <param name="msg">The message to be sent</param>
    public delegate void MsgToMsHandlerDelegate(IncomingManagementServerMessage msg);
}
