using Dratavo.Connect.Common.ProcessingPriorities;

namespace Dratavo.Connect.TransactionEngine.Communication;

/// <summary>
/// The class which is used to transfer data from the Transaction Engine
/// and protocol adapters.
/// </summary>
public class IncomingTransactionEngineMessage
{
    /// <summary>
    /// The device action request.
    /// </summary>
    /// <value>
    /// The device action.
    /// </value>
    public DeviceActionInvocation? DeviceAction { get; set; }

    /// <summary>
    /// The protocol action request.
    /// </summary>
    /// <value>
    /// The protocol action.
    /// </value>
    public ProtocolActionInvocation? ProtocolAction { get; set; }

    /// <summary>
    /// The protocol adapter action request.
    /// </summary>
    /// <value>
    /// The protocol action.
    /// </value>
    public ProtocolAdapterActionInvocation? ProtocolAdapterAction { get; set; }

    /// <summary>
    /// The protocol definitions request.
    /// </summary>
    public ProtocolDefinitions? Protocols { get; set; }

    /// <summary>
    /// The priority of the request to be executed.
    /// </summary>
    public Priorities? Priority => (DeviceAction?.Priority ?? ProtocolAction?.Priority) ?? ProtocolAdapterAction?.Priority;

    /// <summary>
    /// Gets the request id.
    /// </summary>
    /// <value>
    /// The request id.
    /// </value>
    public IEnumerable<uint> RequestIds
    {
        get
        {
            // The device list is returned as the same instance, even when empty. Protocol and
            // adapter requests count only when their RequestId is not 0, and no request at all
            // gives an empty sequence.
            if (DeviceAction?.RequestIds != null)
                return DeviceAction?.RequestIds;
            if (ProtocolAction != null && ProtocolAction.RequestId != 0)
                return new[] { ProtocolAction.RequestId };
            if (ProtocolAdapterAction != null && ProtocolAdapterAction.RequestId != 0)
                return new[] { ProtocolAdapterAction.RequestId };
            return new uint[] { };
        }
    }

    /// <summary>
    /// DeviceAction must not be null here. The protocol actions and Protocols are shared with the
    /// new message, not copied.
    /// </summary>
    public IncomingTransactionEngineMessage Detach(int idsNumberToDetach)
    {
        return new IncomingTransactionEngineMessage()
        {
            DeviceAction = DeviceAction.Detach(idsNumberToDetach),
            ProtocolAction = ProtocolAction,
            ProtocolAdapterAction = ProtocolAdapterAction,
            Protocols = Protocols,
        };
    }

    public override string ToString()
    {
        return $"{nameof(IncomingTransactionEngineMessage)} {DeviceAction} {ProtocolAction} {ProtocolAdapterAction} {Protocols}";
    }
}
