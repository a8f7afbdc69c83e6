using System;
using System.Collections.Generic;

namespace Dratavo.IoT.ManagementServer.Services.ActionScheduling
{
    public class ActionScheduerConfig
    {
        /// <summary>
        /// Retrieves the name of the configuration section within the application's settings file.
        /// </summary>
        public const string SectionName = "actionScheduler";

        /// <summary>
        /// Indicates whether the service is deactivated on bootup or not.
        /// </summary>
        public bool? Deactivated { get; set; }

        /// <summary>
        /// Retrieves the threshold value to detect the capacity breach for the redundant service resources.
        /// </summary>
        public int? CapacityThresholdValue { get; set; }

        #region Workers management
        /// <summary>
        /// Retrieves the number of multiplier to be applied on <see cref="Environment.ProcessorCount"/> to determine the worker count.
        /// </summary>
        public int? WorkersCountMultiplierPerCore { get; set; }

        /// <summary>
        /// Retrieves the timeout value to detect the long running actions in the queue.
        /// </summary>
        public int? QueueTimeoutMin { get; set; }

        /// <summary>
        /// Per-resource overrides, matched by ResourceId. It stays null if the section leaves it
        /// out.
        /// </summary>
        public List<PerResourceConfigItem> PerResource { get; set; }

        /// <summary>
        /// Retrieves the number of workers to be configured.
        /// </summary>
        /// <remarks>Leave as null for automatic computation: <see cref="Environment.ProcessorCount"/> times <see cref="WorkersCountMultiplierPerCore"/>.</remarks>
        public int? WorkersCount { get; set; }

        /// <summary>
        /// Retrieves the initial processing time to be assumed if nothing was completed yet.
        /// </summary>
        public int InitialAverageProcessingTimeMs { get; set; } = 0;

        /// <summary>
        /// Retrieves the size of the old processing times history table to take an moving average from.
        /// </summary>
        public int CapacityBufferSizeMs { get; set; } = 0;

        /// <summary>
        /// Retrieves the number of seconds how ofthen to recalculate average capcity threshold.
        /// </summary>
        public int? ThresholdMinRecalculationPeriodSec { get; set; }

        /// <summary>
        /// Retrieves the flag to determine if new threshold value should be reported as information or errors.
        /// </summary>
        public bool? ThresholdRecalculationReportAsInfo { get; set; }

        /// <summary>
        /// Indicates the calculated value for the workers count.
        /// </summary>
        public int WorkersCountCalculated
        {
            get
            {
                // When WorkersCount is set, it is still multiplied by
                // WorkersCountMultiplierPerCore, so 4 workers with a multiplier of 2 gives 8. With
                // nothing set on a machine with 8 cores, the result is 8 × 1 = 8.
                return (WorkersCount ?? System.Environment.ProcessorCount) * (WorkersCountMultiplierPerCore ?? 1);
            }
        }
        #endregion

        public class PerResourceConfigItem
        {
            /// <summary>
            /// Retrieves resource id the config should be applied to.
            /// </summary>
            public string ResourceId
            {
                get;
                set;
            }

            /// <summary>
            /// Retrieves the maximum number of cuncurrent actions for the redundant servcice resource.
            /// </summary>
            public int? CapacityThresholdValue
            {
                get;
                set;
            }

            /// <summary>
            /// Retrieves the minimum amount of missing messags to trigger full detach event call.
            /// </summary>
            public int? DetachMinAmountValue
            {
                get;
                set;
            }
        }
    }
}
