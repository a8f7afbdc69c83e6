using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.Common.ProcessingPriorities;
using Dratavo.Connect.ProtocolDefinitions.Models.State;

namespace Dratavo.Connect.TransactionEngine.Communication;

/// <summary>
/// The class which is used to notify the requester about the action's outcome.
/// </summary>
public class ActionResponse
{
    /// <summary>
    /// Gets or sets the name of the protocol adapter.
    /// </summary>
    /// <value>
    /// The name of the protocol adapter.
    /// </value>
    public string ProtocolAdapterInternalId
    {
        get; set;
    }

    /// <summary>
    /// Gets or sets the protocol adapter physical internal id.
    /// </summary>
    /// <value>
    /// The protocol adapter physical internal id.
    /// </value>
    public string PhysicalProtocolAdapterInternalId
    {
        get; set;
    }

    /// <summary>
    /// Gets or sets the device profile internal id.
    /// </summary>
    /// <value>
    /// The device profile internal id.
    /// </value>
    public string DeviceProfileInternalId
    {
        get; set;
    }

    /// <summary>
    /// Gets or sets the name of the device.
    /// </summary>
    /// <value>
    /// The name of the device.
    /// </value>
    public string DeviceInternalId
    {
        get; set;
    }

    /// <summary>
    /// Gets or sets the name of the protocol instance.
    /// </summary>
    /// <value>
    /// The name of the protocol instance.
    /// </value>
    public string ProtocolInstanceAddress
    {
        get; set;
    }

    public string RegisterAPISettingsJson
    {
        get; set;
    }

    /// <summary>
    /// Gets or sets the success.
    /// </summary>
    /// <value>
    /// The success.
    /// </value>
    public bool Success
    {
        get; set;
    }

    /// <summary>
    /// Gets or sets a value indicating whether indicates whether the response is partially successful.
    /// </summary>
    /// <value>
    ///   <c>true</c> if response is partially successful; otherwise, <c>false</c>.
    /// </value>
    public bool PartialSuccess
    {
        get; set;
    }

    /// <summary>
    /// Gets or sets the message.
    /// </summary>
    /// <value>
    /// The message.
    /// </value>
    public string Message
    {
        get; set;
    }

    /// <summary>
    /// The device state.
    /// Only if the state of the device reflected in a profile resource
    /// </summary>
    public State DeviceState
    {
        get; set;
    }

    /// <summary>
    /// Gets or sets the action identifier.
    /// </summary>
    /// <value>
    /// The action identifier.
    /// </value>
    public string ActionId
    {
        get; set;
    }

    /// <summary>
    /// Gets or sets the name of the action.
    /// </summary>
    /// <value>
    /// The name of the action.
    /// </value>
    public string ActionName
    {
        get; set;
    }

    /// <summary>
    /// Gets or sets the time stamp.
    /// </summary>
    /// <value>
    /// The time stamp.
    /// </value>
    public string TimeStamp
    {
        get; set;
    }

    /// <summary>
    /// Gets or sets the error code.
    /// </summary>
    /// <value>
    /// The error code.
    /// </value>
    public uint ErrorCode
    {
        // ErrorCodesHelper.IsActionInvocationErrorCode treats 0 as no error. ToString prints an
        // undefined code with an empty description, e.g. "ErrorCode:12345()".
        get; set;
    }

    /// <summary>
    /// Gets or sets the request identifier.
    /// </summary>
    /// <value>
    /// The request identifier.
    /// </value>
    public uint RequestId
    {
        get; set;
    }

    /// <summary>
    /// Gets or sets the operation identifier.
    /// </summary>
    /// <value>
    /// The operation identifier.
    /// </value>
    public string OperationId
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the protocol identifier.
    /// </summary>
    /// <value>
    /// The protocol identifier.
    /// </value>
    public string ProtocolInternalId
    {
        get; set;
    }

    /// <summary>
    /// Gets or sets whether this action is a long running action.
    /// </summary>
    public bool IsLongRunning
    {
        get;
        set;
    }

    /// <summary>
    /// Gets by Transaction Engine.
    /// Is a meta-transaction response.
    /// </summary>
    public bool IsMetatransactionResponse
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the action tracking info.
    /// </summary>
    public ActionTrackingInfo ActionTrackingInfo
    {
        get; set;
    }

    /// <summary>
    /// Transaction Engine only uses for profiles
    /// </summary>
    public uint? BatchTransactionId
    {
        get;
        set;
    }

    /// <summary>
    /// Transaction Engine only uses for profiles
    /// </summary>
    public Priorities? Priority
    {
        // IncomingManagementServerMessage.Priority reads this ahead of its own explicit priority,
        // so setting it also changes the wrapper's priority.
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the connection status event.
    /// </summary>
    /// <value>
    /// The connection status event.
    /// </value>
    public ConnectionStatusEvent ConnectionStatusEvent
    {
        get; set;
    }

    /// <summary>
    /// Metadata associated with the action response. It is a dictionary of key <see cref="ActionResponseMetadataIds"/> and an object since each metadataType can have different type value
    /// </summary>
    public Dictionary<ActionResponseMetadataIds, object>? Metadata
    {
        get; set;
    }

    /// <summary>
    /// Determines whether the response is device related
    /// </summary>
    /// <returns>If this device action has device ids</returns>
    public bool IsForDevice()
    {
        // An empty DeviceInternalId counts as no device, so ToString formats the response as a
        // protocol response.
        return !string.IsNullOrEmpty(DeviceInternalId);
    }

    /// <summary>
    /// Returns a <see cref="string" /> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="string" /> that represents this instance.
    /// </returns>
    public override string ToString()
    {
        var errorCodeDescription = $"ErrorCode:{ErrorCode}({ErrorCodesHelper.GetDescription(ErrorCode)})";
        var message = Message;
        // Only Message is masked for flagged action ids; ErrorCode, Metadata and the other fields
        // are still logged.
        if (ProtocolAdapterMessageConstants.ShouldPreventLoggingForActionOrMessage(ActionId))
        {
            message = ProtocolAdapterMessageConstants.PreventLogTokenString;
        }

        var jsonMetaData = "";
        // Metadata values are formatted through their own ToString, and a throw there would
        // otherwise lose the whole log line.
        try
        {
            // A null or empty dictionary logs "Metadata: " with nothing after it. Each entry
            // prints as Key->Value, entries are joined by ", ", and a null value prints empty
            // after the arrow.
            if (Metadata != null && Metadata.Values.Any())
            {
                jsonMetaData = string.Join(", ", Metadata.Select(x => $"{x.Key}->{x.Value?.ToString() ?? ""}"));
            }
        }
        catch
        {
            jsonMetaData = "Failed to serialize metadata";
        }

        // The device form logs Device and ProtocolInstanceAddress, and the protocol form logs PA
        // and Protocol instead; both log the same action fields.
        return IsForDevice()
            ? $"Device {nameof(ActionResponse)} " +
              $"Name:{ActionName} ActionId:{ActionId} Success:{Success} {errorCodeDescription} Message:{message} " +
              $"trid:{RequestId} prty:{Priority?.ToString() ?? "-"} " +
              $"Device:{DeviceInternalId} ProtocolInstanceAddress:{ProtocolInstanceAddress} {ActionTrackingInfo} ConnectionStatusEvent: {ConnectionStatusEvent} Metadata: {jsonMetaData}"
            : $"Protocol {nameof(ActionResponse)} " +
              $"Name:{ActionName} ActionId:{ActionId} Success:{Success} {errorCodeDescription} Message:{message} " +
              $"trid:{RequestId} prty:{Priority?.ToString() ?? "-"} " +
              $"PA:{ProtocolAdapterInternalId} Protocol:{ProtocolInternalId} {ActionTrackingInfo} ConnectionStatusEvent: {ConnectionStatusEvent} Metadata: {jsonMetaData}";
    }
}

/// <summary>
/// Keys for ActionResponse.Metadata. The value type depends on the key, so readers must cast each
/// value by its key.
/// </summary>
public enum ActionResponseMetadataIds
{
    ActionResponseClusterMetadata,
}
