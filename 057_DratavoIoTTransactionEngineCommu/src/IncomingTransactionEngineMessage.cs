/*
 * Envelope for work sent to the transaction engine: a device, protocol or protocol-adapter action,
 * or protocol definitions. Priority and RequestIds are taken from whichever action is present, in
 * that order. Detach splits a device action batch.
 */
using System.Collections.Generic;
using Dratavo.IoT.Common.ProcessingPriorities;

namespace Dratavo.IoT.TransactionEngine.Communication
{
    public class IncomingTransactionEngineMessage
    {
        public DeviceActionInvocation? DeviceAction { get; set; }
        public ProtocolActionInvocation? ProtocolAction { get; set; }
        public ProtocolAdapterActionInvocation? ProtocolAdapterAction { get; set; }
        public ProtocolDefinitions? Protocols { get; set; }

        /// <summary>
        /// Takes the first non-null priority: device action, then protocol action, then
        /// protocol-adapter action.
        /// </summary>
        public Priorities? Priority => DeviceAction?.Priority ?? ProtocolAction?.Priority ?? ProtocolAdapterAction?.Priority;

        /// <summary>
        /// Returns the device action's list when it exists, otherwise the protocol or adapter
        /// action's single id. A RequestId of 0 counts as no id, so a message with only id-0
        /// actions yields an empty sequence.
        /// </summary>
        public IEnumerable<uint> RequestIds
        {
            get
            {
                if (DeviceAction?.RequestIds != null)
                {
                    return DeviceAction?.RequestIds!;
                }

                if (ProtocolAction != null && ProtocolAction.RequestId != 0)
                {
                    return new uint[] { ProtocolAction.RequestId };
                }

                if (ProtocolAdapterAction != null && ProtocolAdapterAction.RequestId != 0)
                {
                    return new uint[] { ProtocolAdapterAction.RequestId };
                }

                return new uint[0];
            }
        }

        /// <summary>
        /// Requires DeviceAction to be non-null. The other payloads are shared by reference with
        /// this message, not copied.
        /// </summary>
        public IncomingTransactionEngineMessage Detach(int idsNumberToDetach)
        {
            return new IncomingTransactionEngineMessage
            {
                DeviceAction = DeviceAction!.Detach(idsNumberToDetach),
                ProtocolAction = ProtocolAction,
                ProtocolAdapterAction = ProtocolAdapterAction,
                Protocols = Protocols
            };
        }

        public override string ToString()
        {
            return $"{nameof(IncomingTransactionEngineMessage)} {DeviceAction} {ProtocolAction} {ProtocolAdapterAction} {Protocols}";
        }
    }
}
