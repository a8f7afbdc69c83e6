/*
 * Carries the outcome of an action that a protocol adapter ran for a device or for a protocol, and
 * turns it into a one-line log string. ToString uses IsForDevice to pick the device or protocol
 * layout. It hides the message for action ids that ProtocolAdapterMessageConstants marks as not to
 * be logged, adds the error text from ErrorCodesHelper, and flattens Metadata into key->value
 * pairs.
 */
using System.Collections.Generic;
using System.Linq;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Definitions;
using Dratavo.IoT.Common.ProcessingPriorities;
using State = Dratavo.IoT.ProtocolDefinitions.Models.State.State;

namespace Dratavo.IoT.TransactionEngine.Communication
{
    public class ActionResponse
    {
        public string? ProtocolAdapterInternalId { get; set; }
        public string? PhysicalProtocolAdapterInternalId { get; set; }
        public string? DeviceProfileInternalId { get; set; }
        public string? DeviceInternalId { get; set; }
        public string? ProtocolInstanceAddress { get; set; }
        public string? RegisterAPISettingsJson { get; set; }
        public bool Success { get; set; }
        public bool PartialSuccess { get; set; }
        public string? Message { get; set; }
        public State? DeviceState { get; set; }
        public string? ActionId { get; set; }
        public string? ActionName { get; set; }
        public string? TimeStamp { get; set; }
        public uint ErrorCode { get; set; }
        public uint RequestId { get; set; }
        public string? OperationId { get; set; }
        public string? ProtocolInternalId { get; set; }
        public bool IsLongRunning { get; set; }
        public bool IsMetatransactionResponse { get; set; }
        public ActionTrackingInfo? ActionTrackingInfo { get; set; }
        public uint? BatchTransactionId { get; set; }

        public Priorities? Priority { get; set; }

        public ConnectionStatusEvent ConnectionStatusEvent { get; set; }
        public Dictionary<ActionResponseMetadataIds, object>? Metadata { get; set; }

        public bool IsForDevice()
        {
            // A null or empty DeviceInternalId makes this a protocol-level response, so ToString
            // uses the protocol layout.
            return !string.IsNullOrEmpty(DeviceInternalId);
        }

        public override string ToString()
        {
            // GetDescription returns the Description attribute, falls back to the enum name, and
            // returns null for an undefined code. For example, ErrorCode 11 gives
            // "ErrorCode:11(Action timed out while waiting for message)".
            var error = $"ErrorCode:{ErrorCode}({ErrorCodesHelper.GetDescription(ErrorCode)})";
            var message = Message;
            // The real message is replaced with a fixed placeholder so that it never reaches the
            // log for these action ids.
            if (ProtocolAdapterMessageConstants.ShouldPreventLoggingForActionOrMessage(ActionId))
            {
                message = "????";
            }

            string? metadata;

            try
            {
                // Metadata is written only when it is non-null and has at least one entry, using
                // each value's own ToString. The catch keeps a failing value from breaking the
                // whole log line.
                metadata = Metadata is { Values.Count: > 0 } ? string.Join(", ", Metadata.Select(x => $"{x.Key}->{x.Value}")) : "";
            }
            catch
            {
                metadata = "Failed to serialize metadata";
            }

            if (IsForDevice())
            {
                return $"Device {nameof(ActionResponse)} Name:{ActionName} ActionId:{ActionId} " +
                    $"Success:{Success} {error} Message:{message} trid:{RequestId} prty:{Priority?.ToString() ?? "-"} " +
                    $"Device:{DeviceInternalId} ProtocolInstanceAddress:{ProtocolInstanceAddress} {ActionTrackingInfo} ConnectionStatusEvent: {ConnectionStatusEvent} Metadata: {metadata}";
            }

            // Protocol responses log the adapter and protocol ids where device responses log the
            // device id and instance address.
            return $"Protocol {nameof(ActionResponse)} Name:{ActionName} ActionId:{ActionId} " +
                $"Success:{Success} {error} Message:{message} trid:{RequestId} prty:{Priority?.ToString() ?? "-"} " +
                $"PA:{ProtocolAdapterInternalId} Protocol:{ProtocolInternalId} {ActionTrackingInfo} ConnectionStatusEvent: {ConnectionStatusEvent} Metadata: {metadata}";
        }
    }
}
