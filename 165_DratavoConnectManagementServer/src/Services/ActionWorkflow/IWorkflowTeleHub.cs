/*
 * Disposable telemetry hub that counts processed devices by a given amount and counts aggregation
 * batches.
 */
using Dratavo.Connect.Telemetry;
using System;

namespace Dratavo.Connect.ManagementServer.Services.ActionWorkflow;

public interface IWorkflowTeleHub : ITelemetryHub, IDisposable
{
    void AddNumberOfProcessedDevices(long numberOfDevices);
    void AddAggregationBatches();
}
