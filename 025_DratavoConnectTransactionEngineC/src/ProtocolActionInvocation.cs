using Dratavo.Connect.Common.ProcessingPriorities;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;

namespace Dratavo.Connect.TransactionEngine.Communication;

/// <summary>
/// This class is used to invoke an action on a protocol.
/// </summary>
public class ProtocolActionInvocation
{
    /// <summary>
    /// Gets or sets the protocol action.
    /// </summary>
    /// <value>
    /// The protocol action.
    /// </value>
    public Action Action { get; set; }

    /// <summary>
    /// Gets or sets the name of the protocol.
    /// </summary>
    /// <value>
    /// The name of the protocol.
    /// </value>
    public string ProtocolId { get; set; }

    /// <summary>
    /// Gets or sets name of the protocol adapter.
    /// </summary>
    /// <value>
    /// The name of the protocol adapter.
    /// </value>
    public string ProtocolAdapterId { get; set; }

    /// <summary>
    /// Gets or sets the request identifier.
    /// </summary>
    /// <value>
    /// The request identifier.
    /// </value>
    public uint RequestId { get; set; }

    /// <summary>
    /// Gets or sets the name of the protocol instance.
    /// </summary>
    /// <value>
    /// The name of the protocol instance.
    /// </value>
    public string ProtocolInstanceId { get; set; }
    /// <summary>
    /// Priority comes from Action, so a null Action gives a null priority and
    /// IncomingTransactionEngineMessage moves on to ProtocolAdapterAction.
    /// </summary>
    public ActionTrackingInfo ActionTrackingInfo { get; set; }

    /// <summary>
    /// The priority of the action to be executed.
    /// </summary>
    public Priorities? Priority => Action?.Priority;
    /// <summary>
    /// IncomingTransactionEngineMessage.RequestIds treats RequestId 0 as no request, so trid:0 here
    /// means none was set. ProtocolInstanceId is not logged.
    /// </summary>
    public override string ToString()
    {
        return $"{nameof(ProtocolActionInvocation)} {Action} trid:{RequestId} protocolId:{ProtocolId} protocolAdapterId:{ProtocolAdapterId} {ActionTrackingInfo}";
    }
}
