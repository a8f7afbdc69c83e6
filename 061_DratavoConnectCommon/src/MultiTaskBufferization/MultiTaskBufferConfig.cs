using System;

namespace Dratavo.Connect.Common.MultiTaskBufferization
{
    /// <summary>
    /// Only one of FixedTaskNumber or TasksPerCore takes effect; whichever is set last wins.
    /// </summary>
    public class MultiTaskBufferConfig
    {
        public string BufferId { get; private set; }

        /// <summary>
        /// Gets the TotalTasksCount.
        /// </summary>
        public int TotalTasksCount { get; private set; }

        /// <summary>
        /// Sets the amount of tasks processing the messages
        /// </summary>
        public int FixedTaskNumber {set => TotalTasksCount = value <= 0 ? 1 : value;}

        /// <summary>
        /// Sets the amount of tasks processing the messages per one CPU uint
        /// will be set to 1 per CPU
        /// </summary>
        public int TasksPerCore
        {
            // For example, with 8 processors and a value of 2, TotalTasksCount becomes 16; zero or
            // negative values count as 1 per core.
            set
            {
                var multiTask = value <= 0 ? 1 : value;
                TotalTasksCount = Environment.ProcessorCount * multiTask;
            }
        }
        
        public IMultiTaskBufferTelemetryHub TelemetryHub { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiTaskBufferConfig"/> class.
        /// </summary>
        /// <param name="bufferId">The buffer unique identifier.</param>
        public MultiTaskBufferConfig(string bufferId)
        {
            BufferId = bufferId;
            // By default one worker task is used.
            FixedTaskNumber = 1;
        }
    }
}
