/*
 * Two scheduler enums: the state of a queued action container, and the reason an action request
 * failed, where None means the request did not fail.
 */
using Dratavo.IoT.Common.Diagnostics;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Common.ProcessingPriorities;
using Dratavo.IoT.Common.ResourceManagement;
using Dratavo.IoT.ManagementServer.Services.Actions.ActionTracking;
using Dratavo.IoT.ManagementServer.Services.ResourceManagement;
using Dratavo.IoT.Telemetry;

namespace Dratavo.IoT.ManagementServer.Services.ActionScheduling
{
    public enum ActionQueueContainerStates
    {
        Pending,
        Processing,

        FailedToStartProcessing
    }

    public enum ActionRequestFailureReasons
    {
        None,
        Expired,
        Overloading
    }
}
