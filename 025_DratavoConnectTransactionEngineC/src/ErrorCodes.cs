using System.ComponentModel;

namespace Dratavo.Connect.TransactionEngine.Communication;

/// <summary>
/// Codes sent with the responses of the server and the protocol stacks. Declared from the members
/// its callers name; the value is the one the IoT version of this enum gives the same member.
/// </summary>
public enum ErrorCodes : uint
{
    /// <summary>
    /// No error.
    /// </summary>
    Success = 0U,

    /// <summary>
    /// No error while processing.
    /// </summary>
    ProcessingSuccess = 0U,

    /// <summary>
    /// No handler is installed for the protocol being targeted.
    /// </summary>
    [Description("Failed to find a handler matching the specified protocol id")]
    INVALID_PROTOCOL = 2U,

    /// <summary>
    /// The action refers to a transaction that is not defined.
    /// </summary>
    [Description("Invalid action id")]
    INVALID_TRANSACTION = 3U,

    /// <summary>
    /// The action cannot be performed on the protocol adapter targeted.
    /// </summary>
    [Description("This action cannot be performed on the protocol stack specified")]
    INVALID_PROTOCOL_ADAPTER_TARGET = 5U,

    /// <summary>
    /// No JSON template corresponds to the message id being sent.
    /// </summary>
    [Description("Internal server error .. failed to find a JSON corresponding to message id being sent")]
    InternalError = 7U,

    /// <summary>
    /// The device answered the action with its failure branch.
    /// </summary>
    [Description("Error while executing action on device side")]
    NoResponseReceivedFromDevice = 9U,

    /// <summary>
    /// Timed out while waiting for the device to send the expected message.
    /// </summary>
    [Description("Action timed out while waiting for message")]
    ReceivedUnknown = 11U,

    /// <summary>
    /// The request id is outside the range of its sender.
    /// </summary>
    [Description("Invalid request id")]
    INVALID_REQUEST_ID = 13U,

    /// <summary>
    /// The request id is already used by a running transaction.
    /// </summary>
    [Description("Request id is already in use")]
    TransactionRequestIdInUse = 14U,

    /// <summary>
    /// The protocol adapter targeted for a batch is not found.
    /// </summary>
    [Description("Failed to find a handler matching the specified protocol stack id")]
    INVALID_TARGET_PA_BATCH = 15U,

    /// <summary>
    /// The device type of the invocation is not recognized.
    /// </summary>
    [Description("Unrecognized device type")]
    INVALID_DEVICE = 16U,

    /// <summary>
    /// The protocol adapter reported that its API server failed.
    /// </summary>
    [Description("API Server is unreachable from PA")]
    ProtocolProcessingError = 18U,

    /// <summary>
    /// No protocol adapter is connected to take the request.
    /// </summary>
    [Description("Protocol adapter is unreachable")]
    NoProtocolAdapterAvailableToProcessTheRequest = 19U,

    /// <summary>
    /// The device did not authorize the request.
    /// </summary>
    [Description("Request was not authorized by the server")]
    DeviceRejectedMessage = 21U,

    /// <summary>
    /// A meta transaction cannot start: one of its alert ids is in use.
    /// </summary>
    [Description("Failed to start meta-transaction, required alert id already in use")]
    TransactionAlertIdsAlreadyUsed = 22U,

    /// <summary>
    /// A meta transaction cannot start: its alert ids are not specified.
    /// </summary>
    [Description("Failed to start meta-transaction, alert id is not specified")]
    TransactionMissingAlertIds = 23U,

    /// <summary>
    /// A meta transaction timed out while waiting for an alert.
    /// </summary>
    [Description("Meta-transaction timed out while waiting for alert")]
    RequestTimeout = 24U,

    /// <summary>
    /// Actions for disconnected devices are not sent.
    /// </summary>
    [Description("Message was not sent to device since it is not reachable")]
    DisconnectedDeviceActionsNotSupported = 25U,

    /// <summary>
    /// The response could not be processed.
    /// </summary>
    GeneralResponseProcessingError = 26U,

    [Description("Device is busy")]
    DeviceBusy = 27U,

    [Description("Device returned an invalid response")]
    DeviceInvalidResponse = 28U,

    [Description("Device requires a restart")]
    RestartRequired = 29U,
}
