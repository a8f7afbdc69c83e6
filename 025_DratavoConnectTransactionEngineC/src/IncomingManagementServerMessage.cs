using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.ProcessingPriorities;
using Dratavo.Connect.Common.ResourceManagement;

namespace Dratavo.Connect.TransactionEngine.Communication;

/// <summary>
/// This class is used to return different types of messages to the consumer.
/// </summary>
public class IncomingManagementServerMessage
{
    public IncomingManagementServerMessage()
    { }

    /// <summary>
    /// Sets only the fallback priority. A priority on ActionResponse still wins when read.
    /// </summary>
    public IncomingManagementServerMessage(Priorities? messagePriority)
    {
        Priority = messagePriority;
    }

    /// <summary>
    /// Gets or sets the device profiles.
    /// </summary>
    /// <value>
    /// The device profiles.
    /// </value>
    public DeviceProfile? DeviceProfiles { get; set; }

    /// <summary>
    /// Gets or sets the action response.
    /// </summary>
    /// <value>
    /// The action response.
    /// </value>
    public ActionResponse? ActionResponse { get; set; }

    /// <summary>
    /// Gets or sets the new devices.
    /// </summary>
    /// <value>
    /// The new devices.
    /// </value>
    public NewDevices? NewDevices { get; set; }

    /// <summary>
    /// Notifies about the new PA installed and configured to register API.
    /// </summary>
    public ApiRegistered? ApiRegistered { get; set; }

    public PACustomAlert? PACustomAlert { get; set; }

    public ProtocolAdapterHealthCheckState? ProtocolAdapterHealthCheckState { get; set; }

    public ProtocolAdapterState? ProtocolAdapterState { get; set; }

    public DataFileMessage? DataFileMessage { get; set; }

    public ProtocolAdapterRemoteControlResponse? ProtocolAdapterRemoteControlResponse { get; set; }

    /// <summary>
    /// The priority of the management server message to be executed.
    /// </summary>
    public Priorities? Priority
    {
        //If an action response exists priority is taken from it, otherwise a specific priority can be set by TE or ResourceAdapter.
        get
        {
            // If the explicit priority is X and ActionResponse.Priority is Y, this reads Y. It
            // reads X only when ActionResponse or its priority is null.
            return ActionResponse?.Priority ?? messageExplicitPriority;
        }
        set
        {
            messageExplicitPriority = value;
        }
    }

    private Priorities? messageExplicitPriority;

    /// <summary>
    /// This is consumed only by the PAs. It is set by <see cref="PAConsumedResourcesHelpers.CopyToMessage"/>.
    /// Which is called by <see cref="PAConsumedResourcesManager"/>
    /// </summary>
    public IConsumedResources? ConsumedResources { get; set; }

    public override string ToString()
    {
        // Null members join as empty strings, which leaves runs of spaces. ApiRegistered and
        // ConsumedResources are never logged, and DataFileMessage contributes only its DataFile.
        return string.Join(" ", [
            nameof(IncomingManagementServerMessage),
            DeviceProfiles,
            ActionResponse,
            NewDevices,
            ProtocolAdapterState,
            PACustomAlert,
            ProtocolAdapterHealthCheckState,
            DataFileMessage?.DataFile,
            ProtocolAdapterRemoteControlResponse,
            Priority,
        ]);
    }
}
