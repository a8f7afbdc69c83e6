/*
 * Requests one action on a protocol instance through a given protocol adapter, with a single
 * request id.
 */
using Dratavo.IoT.Common.ProcessingPriorities;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;

namespace Dratavo.IoT.TransactionEngine.Communication
{
    public class ProtocolActionInvocation
    {
        public Action? Action { get; set; }
        public string? ProtocolId { get; set; }
        public string? ProtocolAdapterId { get; set; }
        public uint RequestId { get; set; }
        public string? ProtocolInstanceId { get; set; }
        public ActionTrackingInfo? ActionTrackingInfo { get; set; }

        /// <summary>
        /// Null when no Action is set; IncomingTransactionEngineMessage then falls through to the
        /// next source.
        /// </summary>
        public Priorities? Priority => Action?.Priority;

        public override string ToString()
        {
            return $"{nameof(ProtocolActionInvocation)} {Action} trid:{RequestId} protocolId:{ProtocolId} protocolAdapterId:{ProtocolAdapterId} {ActionTrackingInfo}";
        }
    }
}
