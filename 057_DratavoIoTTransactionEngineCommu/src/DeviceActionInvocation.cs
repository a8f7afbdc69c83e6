/*
 * Describes one action to run on a list of devices, with a request id per device, and lets large
 * batches be split apart. Detach takes a leading chunk into a new invocation and leaves the rest
 * in place. Priority is read from the Action, so split-off chunks keep it through the cloned
 * Action.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Dratavo.IoT.Common.ProcessingPriorities;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;

namespace Dratavo.IoT.TransactionEngine.Communication
{
    public class DeviceActionInvocation
    {
        /// <summary>
        /// Devices and RequestIds are treated as parallel lists: Detach splits both at the same
        /// position.
        /// </summary>
        public List<DeviceIdentificationInfo> Devices { get; set; } = new();
        public Action? Action { get; set; }
        public string? DeviceProfileInternalId { get; set; }
        public string? ProtocolInternalId { get; set; }
        public List<uint>? RequestIds { get; set; }
        public ActionTrackingInfo? ActionTrackingInfo { get; set; }

        public Priorities? Priority => Action?.Priority;

        /// <summary>
        /// Moves the first idsNumberToDetach devices and request ids into a new invocation and
        /// keeps the rest here. For example, 5 devices and detach 2 gives 2 in the result and 3
        /// left here. A count at or above the list size moves everything and leaves this invocation
        /// empty.
        /// </summary>
        public DeviceActionInvocation Detach(int idsNumberToDetach)
        {
            var devices = Devices?.Take(idsNumberToDetach).ToList();
            Devices = Devices?.Skip(idsNumberToDetach).ToList()!;

            var requestIds = RequestIds?.Take(idsNumberToDetach).ToList();
            RequestIds = RequestIds?.Skip(idsNumberToDetach).ToList();

            return new DeviceActionInvocation
            {
                Devices = devices!,
                RequestIds = requestIds,
                Action = Action!.Clone(),
                DeviceProfileInternalId = DeviceProfileInternalId,
                ProtocolInternalId = ProtocolInternalId,
                ActionTrackingInfo = ActionTrackingInfo
            };
        }

        public override string ToString()
        {
            var str = new StringBuilder();
            str.Append($"{nameof(DeviceActionInvocation)} {Action} #RequestIds:{RequestIds?.Count ?? 0} ");

            if (RequestIds != null)
            {
                // Long id lists are shortened to indices 0-2, then Count-4 through Count-2. For
                // example, with 10 ids it prints indices 0,1,2, then " ... ", then 6,7,8.
                if (RequestIds.Count > 6)
                {
                    str.Append("(");
                    for (var i = 0; i < 3; i++)
                    {
                        str.Append($"{RequestIds[i]},");
                    }

                    str.Append(" ... ");
                    for (var i = RequestIds.Count - 4; i < (RequestIds.Count - 1); i++)
                    {
                        str.Append($"{RequestIds[i]},");
                    }
                    str.Append(") ");
                }
                else if (RequestIds.Count > 0)
                {
                    str.Append("(");
                    str.Append(string.Join(",", RequestIds));
                    str.Append(") ");
                }
            }

            str.Append($"#Devices:{Devices.Count} protocolIId:{ProtocolInternalId} {ActionTrackingInfo}");
            return str.ToString();
        }

        /// <summary>
        /// Logs a single request id; RequestIds must be non-null and requestIdIndex must be in
        /// range, or this throws.
        /// </summary>
        public string ToString(int requestIdIndex)
        {
            return $"{nameof(DeviceActionInvocation)} {Action} trid:{RequestIds![requestIdIndex]} #RequestIds:{RequestIds.Count} #Devices:{Devices.Count} protocolIId:{ProtocolInternalId} {ActionTrackingInfo}";
        }
    }
}
