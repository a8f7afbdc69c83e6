/*
 * Disposable service that runs a single device workflow from its context under a cancellation
 * token and returns the workflow result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.IoT.ManagementServer.DataStructures.Rules;

namespace Dratavo.IoT.ManagementServer.Services.ActionWorkflow
{
    public interface IDeviceWorkflowFactoryService : IDisposable
    {
        Task<DeviceWorkflowResult> RunDeviceWorkflowAsync(
            IDeviceWorkflowContext workflowCtx,
            CancellationToken cancellationToken
        );
    }
}
