/*
 * Holds workflow limits and timings, with defaults set in the constructor for any value the
 * "workflowSettings" section leaves unset.
 */
namespace Dratavo.IoT.ManagementServer.Services.ActionWorkflow
{
#nullable disable
    public class WorkflowSettings
    {
        public WorkflowSettings()
        {
            // 1440 minutes is 24 hours.
            MaxWorkflowTimeInMinutes = 1440;
            FailGoToLimit = 2;
            // Kept as a semicolon-separated string of seconds; nothing here parses it.
            IncrementalDelayBetweenRetriesSec = "5;15;30;60;120";
            DeviceActionAggTimeMs = 50;
            DelayTimerGranularitySec = 1;
        }

        public const string SectionName = "workflowSettings";
        public int MaxWorkflowTimeInMinutes { get; set; }
        public int FailGoToLimit { get; set; }
        public string IncrementalDelayBetweenRetriesSec { get; set; }
        public int DeviceActionAggTimeMs { get; set; }
        public int DelayTimerGranularitySec { get; set; }
    }
}
