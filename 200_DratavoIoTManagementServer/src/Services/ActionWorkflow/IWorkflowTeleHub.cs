using System;
using Dratavo.IoT.Telemetry;

namespace Dratavo.IoT.ManagementServer.Services.ActionWorkflow
{
    /// <summary>
    /// Holds workflow-related counters that would be written to DAT regularly
    /// </summary>
    public interface IWorkflowTeleHub : ITelemetryHub, IDisposable
    {
        /// <summary>
        /// Devices handled since the last report.
        /// </summary>
        void AddNumberOfProcessedDevices(long numberOfDevices);
        void AddAggregationBatches();
    }
}
