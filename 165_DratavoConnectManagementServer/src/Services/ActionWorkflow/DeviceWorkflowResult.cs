/*
 * Holds the per-operation statuses from one device's workflow run, and exposes the number of
 * entries and the number whose status is Completed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.Connect.ManagementServer.Services.ActionWorkflow
{
    public readonly record struct DeviceWorkflowResult(IReadOnlyList<(IWorkflowOperation Operation, WorkflowActionStatus Status)> ActionStatuses)
    {
        public int Total => ActionStatuses.Count;
        public int Successful => ActionStatuses.Count(x => x.Status == WorkflowActionStatus.Completed);
    }
}
