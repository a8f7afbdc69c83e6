/*
 * Buffer identity, worker count and optional telemetry for MultiTaskBuffer; the count starts at 1.
 */
using System;

namespace Dratavo.IoT.Common.MultiTaskBufferization
{
    public class MultiTaskBufferConfig
    {
        public string BufferId { get; private set; }
        public int TotalTasksCount { get; private set; }
        public int FixedTaskNumber
        {
            set
            {
                // Zero or negative values become 1, and whichever setter runs last decides the
                // count.
                TotalTasksCount = value <= 0 ? 1 : value;
            }
        }

        public int TasksPerCore
        {
            set
            {
                var valueToSet = value <= 0 ? 1 : value;
                // For example, TasksPerCore = 2 on an 8-processor machine gives 16 workers.
                TotalTasksCount = Environment.ProcessorCount * valueToSet;
            }
        }

        public IMultiTaskBufferTelemetryHub TelemetryHub { get; set; }

        public MultiTaskBufferConfig(string bufferId)
        {
            BufferId = bufferId;
            FixedTaskNumber = 1;
        }
    }
}
