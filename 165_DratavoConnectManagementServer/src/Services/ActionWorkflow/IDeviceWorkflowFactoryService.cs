/*
 * Disposable service that runs a whole device workflow from its context and returns the result;
 * cancellable.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.ActionWorkflow;

public interface IDeviceWorkflowFactoryService : IDisposable
{
    Task<DeviceWorkflowResult> RunDeviceWorkflowAsync(IDeviceWorkflowContext workflowCtx, CancellationToken cancellationToken);
}
