namespace Dratavo.IoT.TransactionEngine.Communication
{
    using System;
    using System.ComponentModel;
    using System.Reflection;

    /// <summary>
    /// Turns a raw code into readable log text. A member's Description is used if it has one,
    /// otherwise the member name. A value with no member returns null.
    /// </summary>
    public static class ErrorCodesHelper
    {
        public static string? GetDescription(uint value)
        {
            // Casting never fails, so any uint is accepted. Enum.GetName returns null when no
            // member has that value.
            var en = (ErrorCodes)value;
            var type = en.GetType();
            var name = Enum.GetName(type, en);
            if (name != null)
            {
                var field = type.GetField(name);
                if (field != null)
                {
                    if (Attribute.GetCustomAttribute(field,
                            typeof(DescriptionAttribute)) is DescriptionAttribute attr)
                    {
                        return attr.Description;
                    }

                    return name;
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Enum of error codes
    /// These error codes are sent with the responses given by server or protocol stack
    /// </summary>
    public enum ErrorCodes : uint
    {
        /// <summary>
        /// Members without a number take the previous value plus one.
        /// ActionInvokeUnreachableAPIServer is 18, and so on up to
        /// ActionInvokeMetatransactionTimeout, which is 24. DisconnectedDevice is fixed at 25 and
        /// GeneralResponseProcessingError is 26. Adding or moving an unnumbered member changes the
        /// codes sent over the wire.
        /// </summary>
        None = 0U,

        /// <summary>
        /// the protocol identifier used to invoke the action is malformed.. does not contain the required tokens
        /// </summary>
        [Description("Malformed protocol identifier, failed to identify protocol")]
        ActionInvokeMalformedProtocolId = 1U,

        /// <summary>
        /// no handler is installed for the protocol being targeted
        /// </summary>
        [Description("Failed to find a handler matching the specified protocol id")]
        ActionInvokeNoHandlerMatchingProtocolId = 2U,

        /// <summary>
        /// the action itself refers to an invalid action id
        /// </summary>
        [Description("Invalid action id")]
        ActionInvokeInvalidActionId = 3U,

        /// <summary>
        /// the action being invoked is valid .. but not supported on the device type involved
        /// </summary>
        [Description("This action is not supported on the specified device type")]
        ActionInvokeDeviceTypeDoesNotSupportAction = 4U,

        /// <summary>
        /// the protocol stack has responded with failure status for this action
        /// </summary>
        [Description("This action cannot be performed on the protocol stack specified")]
        ActionInvokeInvalidPaAction = 5U,

        /// <summary>
        /// the action failed to extract user assignments from trigger that invoked it
        /// </summary>
        [Description("Failed to extract user assignments from action trigger")]
        ActionInvokeFailedToExtractUserAssignments = 6U,

        /// <summary>
        /// system is in a corrupted state .. failed to find a JSON corresponding to message id being sent
        /// </summary>
        [Description("Internal IoT server error .. failed to find a JSON corresponding to message id being sent")]
        ActionInvokeFailedToFindJsonForMessage = 7U,

        /// <summary>
        /// the action failed to apply user assignments on the message being sent
        /// </summary>
        [Description("Failed to apply user assignments to message being sent")]
        ActionInvokeFailedToApplyUserAssignments = 8U,

        /// <summary>
        /// the action failed during execution phase on device side
        /// </summary>
        [Description("Error while executing action on device side")]
        ActionInvokeActionExecutionError = 9U,

        /// <summary>
        /// the action failed during data collection phase from incoming message
        /// </summary>
        [Description("Failed to collect data from incoming message")]
        ActionInvokeDataCollectionFailed = 10U,

        /// <summary>
        /// timed out while waiting for device to send expected message
        /// </summary>
        [Description("Action timed out while waiting for message")]
        ActionInvokeMessageReceiveTimeout = 11U,

        /// <summary>
        /// an identical action is already active for the device involved
        /// </summary>
        [Description("An identical action is already active for device")]
        ActionInvokeAlreadyActive = 12U,

        /// <summary>
        /// request id used with start action is invalid,.. the range is 0 ... 65535
        /// </summary>
        [Description("Invalid request id")]
        ActionInvokeInvalidRequestId = 13U,

        /// <summary>
        /// request id being used is already in use by other actions
        /// </summary>
        [Description("Request id is already in use")]
        ActionInvokeRequestIdInUse = 14U,

        /// <summary>
        /// target protocol adapter is not found
        /// </summary>
        [Description("Failed to find a handler matching the specified protocol stack id")]
        ActionInvokeNoHandlerMatchingProtocolAdapterId = 15U,

        /// <summary>
        /// could not recognize the device type for the invocation parameters provided
        /// </summary>
        [Description("Unrecognized device type")]
        ActionInvoleUnrecognizedDeviceType = 16U,

        /// <summary>
        /// this transaction is already being processed
        /// </summary>
        [Description("This transaction is already being processed")]
        ActionInvokeInvalidTransaction = 17U,

        /// <summary>
        /// the api server being used is unreachable from PA/// </summary>
        [Description("API Server is unreachable from PA")]
        ActionInvokeUnreachableAPIServer,

        /// <summary>
        /// the protocol adapter being used is unreachable from engine/// </summary>
        [Description("Protocol adapter is unreachable")]
        ActionInvokeUnreachablePa,

        /// <summary>
        /// the transaction engine being is unreachable from PA/// </summary>
        [Description("Transaction engine is unreachable")]
        ActionInvokeUnreachableTransactionEngine,

        /// <summary>
        /// the request being made was not authorized by the server being used/// </summary>
        [Description("Request was not authorized by the server")]
        ActionInvokeUnauthorized,

        /// <summary>
        /// meta-transaction cannot be started
        /// the alert id with which it was attempted to start meta-transaction is already in use
        /// </summary>
        [Description("Failed to start meta-transaction, required alert id already in use")]
        ActionInvokeMetatransactionAlertIdInUse,

        /// <summary>
        /// meta-transaction cannot be started
        /// the alert id with which it was attempted to start meta-transaction is not specified
        /// </summary>
        [Description("Failed to start meta-transaction, alert id is not specified")]
        ActionInvokeMetatransactionAlertIdNotSpecified,

        /// <summary>
        /// meta-transaction timed out while waiting for alert from the the client using the meta-transaction
        /// </summary>
        [Description("Meta-transaction timed out while waiting for alert")]
        ActionInvokeMetatransactionTimeout,

        /// <summary>
        /// the action could not be done as device is not in reachable state currently /// </summary>
        [Description("Message was not sent to device since it is not reachable")]
        DisconnectedDevice = 25U,

        /// <summary>
        /// Error during respone processing
        /// </summary>
        [Description("General response processing error")]
        GeneralResponseProcessingError
    }
}
