/*
 * Hooks that shape one workflow run over a collection of devices, where the payload maps an int
 * key to a list of workflow operations. The strategy can replace the payload at start by returning
 * a new one. It builds the operation runner and the per-device contexts, and it is told when each
 * device workflow ends or times out. At completion it receives the overall result together with
 * the payload.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Automatonymous;
using Dratavo.IoT.Common.Communication.WebSockets;
using Dratavo.IoT.DataModels.Actions;
using Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking;
using Dratavo.IoT.ManagementServer.DataStructures.Exceptions;
using Dratavo.IoT.ManagementServer.DataStructures.Rules;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Rules.Engine2;
using Dratavo.IoT.ManagementServer.Services.Actions;
using Dratavo.IoT.ManagementServer.Services.Rules.Engine2;
using Dratavo.IoT.ProtocolDefinitions.Models;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;
using Dratavo.IoT.SemanticEngine.Models;
using Dratavo.IoT.Common.Logging;

namespace Dratavo.IoT.ManagementServer.Services.ActionWorkflow
{
    public interface IDeviceCollectionWorkflowStrategy
    {
        ValueTask<IReadOnlyDictionary<int, IReadOnlyList<IWorkflowOperation>>>OnStart(IReadOnlyDictionary<int, IReadOnlyList<IWorkflowOperation>> payload);

        /// <summary>
        /// Builds the runner around the given action firing service and an aggregation time frame
        /// in milliseconds.
        /// </summary>
        IDeviceOperationRunner CreateDeviceOperationRunner(
            IActionFiringService actionFiringService,
            int aggTimeFrameMs
        );

        /// <summary>
        /// Binds one device to its operation list and the shared runner.
        /// </summary>
        IDeviceWorkflowContext CreateDeviceWorkflowContext(
            IDevice device,
            IReadOnlyList<IWorkflowOperation> operations,
            IDeviceOperationRunner operationRunner
        );

        /// <summary>
        /// The result is nullable, so this hook must handle a device workflow that ended with no
        /// result.
        /// </summary>
        ValueTask OnDeviceWorkflowFinalAsync(
            IDeviceWorkflowContext deviceWorkflowContext,
            DeviceWorkflowResult? result
        );

        /// <summary>
        /// Receives the start time and the timeout in minutes of the device workflow that timed
        /// out.
        /// </summary>
        void OnDeviceWorkflowTimeout(
            IDeviceWorkflowContext deviceWorkflowContext,
            DateTime startTime,
            int timeoutInMinutes
        );

        void OnComplete(
            DeviceCollectionWorkflowResult result,
            IReadOnlyDictionary<int, IReadOnlyList<IWorkflowOperation>> payload
        );
    }
}
