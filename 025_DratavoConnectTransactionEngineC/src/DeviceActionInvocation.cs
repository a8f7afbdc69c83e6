using System.Text;
using Dratavo.Connect.Common.ProcessingPriorities;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;

namespace Dratavo.Connect.TransactionEngine.Communication;

/// <summary>
/// This class is used to invoke an action on a device through protocol adapter.
/// </summary>
public class DeviceActionInvocation
{
    /// <summary>
    /// Gets or sets the device list.
    /// </summary>
    /// <value>
    /// The device list.
    /// </value>
    public List<DeviceIdentificationInfo> Devices { get; set; } = new List<DeviceIdentificationInfo>();

    /// <summary>
    /// Paired with Devices by position. Detach cuts both lists by the same count, so entry i
    /// belongs to request id i.
    /// </summary>
    public List<uint> RequestIds { get; set; }

    /// <summary>
    /// Gets or sets the device action.
    /// </summary>
    /// <value>
    /// The device action.
    /// </value>
    public Action Action { get; set; }

    /// <summary>
    /// Gets or sets the protocol definition internal id.
    /// </summary>
    /// <value>
    /// The name of the protocol resources.
    /// </value>
    public string DeviceProfileInternalId { get; set; }

    /// <summary>
    /// Gets protocol internal id.
    /// </summary>
    /// <value>
    /// The protocol internal id.
    /// </value>
    public string ProtocolInternalId { get; set; }
    public ActionTrackingInfo ActionTrackingInfo { get; set; }

    /// <summary>
    /// The priority of the action to be executed.
    /// </summary>
    public Priorities? Priority => Action?.Priority;

    /// <summary>
    /// Moves the first idsNumberToDetach devices and request ids into a new invocation, and this
    /// instance keeps the rest. A count above the list size moves everything and leaves empty
    /// lists. A negative count moves nothing.
    /// </summary>
    public DeviceActionInvocation Detach(int idsNumberToDetach)
    {
        var devicesNew = Devices?.Take(idsNumberToDetach).ToList();
        Devices = Devices?.Skip(idsNumberToDetach).ToList();
        var requestIdsNew = RequestIds?.Take(idsNumberToDetach).ToList();
        RequestIds = RequestIds?.Skip(idsNumberToDetach).ToList();

        // Action is cloned so the two parts do not share one action, and each part's Priority
        // follows its own copy. ActionTrackingInfo is shared by reference.
        return new DeviceActionInvocation
        {
            Devices = devicesNew,
            RequestIds = requestIdsNew,
            Action = Action.Clone(),
            DeviceProfileInternalId = DeviceProfileInternalId,
            ProtocolInternalId = ProtocolInternalId,
            ActionTrackingInfo = ActionTrackingInfo
        };
    }

    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();
        sb.Append($"{nameof(DeviceActionInvocation)} {Action} #RequestIds:{RequestIds?.Count ?? 0} ");
        if (RequestIds != null)
        {
            // Above six ids, only the first and last three are printed, e.g. ten ids log "(1,2,3,
            // ... 8,9,10,) ". The limit of six keeps the head and the tail from overlapping.
            if (RequestIds.Count > 6)
            {
                sb.Append("(");
                for (int j = 0; j < 3; j++)
                {
                    sb.Append($"{RequestIds[j]},");
                }
                sb.Append(" ... ");
                for (int j = RequestIds.Count - 3; j < RequestIds.Count; j++)
                {
                    sb.Append($"{RequestIds[j]},");
                }

                sb.Append(") ");
            }
            else if (RequestIds.Count > 0)
            {
                sb.Append("(");
                sb.Append(string.Join(",", RequestIds));
                sb.Append(") ");
            }
        }
        sb.Append($"#Devices:{Devices.Count} protocolIId:{ProtocolInternalId} {ActionTrackingInfo}");
        return sb.ToString();
    }

    /// <summary>
    /// requestIdIndex must be a valid index into RequestIds.
    /// </summary>
    public string ToString(int requestIdIndex)
    {
        return $"{nameof(DeviceActionInvocation)} {Action} trid:{RequestIds[requestIdIndex]} #RequestIds:{RequestIds.Count} #Devices:{Devices.Count} protocolIId:{ProtocolInternalId} {ActionTrackingInfo}";
    }
}
