/*
 * Envelope for messages handled by the management server path. It can carry device profiles, an
 * action response, new devices, adapter state or health, alerts, data files or remote-control
 * responses. Priority takes the action response's own priority over the value set explicitly.
 * ConsumedResources travels alongside but is not part of the log string.
 */
using System.Linq;
using System.Text.Json.Nodes;
using Dratavo.IoT.Common.Definitions;
using Dratavo.IoT.Common.ProcessingPriorities;
using Dratavo.IoT.Common.ResourceManagement;
using Dratavo.IoT.ProtocolDefinitions.Models.Profile;

namespace Dratavo.IoT.TransactionEngine.Communication
{
    public class IncomingManagementServerMessage
    {
        /// <summary>
        /// Backing field for the Priority setter only; the getter may return something else.
        /// </summary>
        private Priorities? messageExplicitPriority;

        public IncomingManagementServerMessage()
        {
        }

        public IncomingManagementServerMessage(Priorities? messagePriority)
        {
            Priority = messagePriority;
        }

        public DeviceProfile? DeviceProfiles { get; set; }
        public ActionResponse? ActionResponse { get; set; }
        public NewDevices? NewDevices { get; set; }
        public ApiRegistered? ApiRegistered { get; set; }
        public PACustomAlert? PACustomAlert { get; set; }
        public ProtocolAdapterHealthCheckState? ProtocolAdapterHealthCheckState { get; set; }
        public ProtocolAdapterState? ProtocolAdapterState { get; set; }
        public DataFileMessage? DataFileMessage { get; set; }
        public ProtocolAdapterRemoteControlResponse? ProtocolAdapterRemoteControlResponse { get; set; }
        /// <summary>
        /// The ActionResponse priority wins when it is present. So setting Priority and reading it
        /// back can give a different value if an ActionResponse with a priority is attached.
        /// </summary>
        public Priorities? Priority { 
            get
            {
                var actionResponsePriority = ActionResponse?.Priority;
                if (actionResponsePriority != null)
                {
                    return actionResponsePriority;
                }
                return messageExplicitPriority;
            }
            set => messageExplicitPriority = value; }
        public IConsumedResources? ConsumedResources { get; set; }

        /// <summary>
        /// string.Join writes null payloads as empty strings, so missing parts leave extra spaces.
        /// ApiRegistered is not included.
        /// </summary>
        public override string ToString() => string.Join(" ",
            $"{nameof(IncomingManagementServerMessage)}",
            DeviceProfiles, ActionResponse,
            NewDevices, ProtocolAdapterState,
            PACustomAlert, ProtocolAdapterHealthCheckState,
            DataFileMessage?.DataFile, ProtocolAdapterRemoteControlResponse,
            Priority);
    }
}
