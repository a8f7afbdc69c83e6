/*
 * The three outcomes a device action can report: success, failure or cancellation.
 */
using Automatonymous;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Communication.WebSockets;
using Dratavo.IoT.Common.Diagnostics;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.DataModels.Actions;
using Dratavo.IoT.ManagementServer.DataStructures;
using Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Rules.Engine2;
using Dratavo.IoT.ManagementServer.Services.Actions.ActionTracking;
using Dratavo.IoT.ManagementServer.Services.ActivityTracking;
using Dratavo.IoT.ManagementServer.Services.Devices;
using Dratavo.IoT.ProtocolDefinitions.Models;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;
using Dratavo.IoT.Common.TaskHelpers.AsyncLocks;
using Dratavo.IoT.Telemetry;

namespace Dratavo.IoT.ManagementServer.Services.ActionWorkflow
{
    public enum DeviceActionResultStatus
    {
        Success,
        Failure,
        /// <summary>
        /// Cancelled is a value of its own apart from Failure, so every switch over this enum has
        /// to handle it explicitly.
        /// </summary>
        Cancelled
    }
}
