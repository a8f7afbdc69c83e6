/*
 * Holds the workflow tuning values that are bound from the "workflowSettings" section. The
 * constructor sets defaults that remain for any key the section does not supply.
 */
namespace Dratavo.Connect.ManagementServer.Services.ActionWorkflow
{
    public class WorkflowSettings
    {
        public const string SectionName = "workflowSettings";

        public WorkflowSettings()
        {
            // 24 * 60 = 1440 minutes, which is one day per device workflow.
            MaxWorkflowTimeInMinutes = 24 * 60;
            FailGoToLimit = 2;
            IncrementalDelayBetweenRetriesSec = "5;15;30;60;120";
            DeviceActionAggTimeMs = 50;
            DelayTimerGranularitySec = 1;
        }
        public int MaxWorkflowTimeInMinutes { get; set; }
        public int FailGoToLimit { get; set; }
        public string IncrementalDelayBetweenRetriesSec { get; set; }
        public int DeviceActionAggTimeMs { get; set; }
        public int DelayTimerGranularitySec { get; set; }
    }
}
