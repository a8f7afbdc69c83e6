/*
 * Runs one rule on a schedule. When Quartz fires the job, the rule id is read from the job data
 * map and passed to the rules engine in a filter that names only that rule and marks the run as
 * scheduled.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Quartz;
using Serilog;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.Rules.Engine2;
using Dratavo.Connect.ManagementServer.Services;
using Dratavo.Connect.ManagementServer.Services.DataCollection;
using Dratavo.Connect.ManagementServer.Services.Rules;

namespace Dratavo.Connect.ManagementServer.SchedulerJobs
{
    public class RuleScheduleJob : IJob
    {
        /// <summary>
        /// Job data map key that holds the id of the rule to run.
        /// </summary>
        public const string RuleIdKey = "RuleIdKey";


        private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public RuleScheduleJob(
            IMsDbContextFactory msDbContextFactory,
            IDataReportingService dataReportingService,
            IDeviceStateProcessingService deviceStateProcessingService,
            IRulesService2 rulesService2)
        {
            MsDbContextFactory = msDbContextFactory;
            DataReportingService = dataReportingService;
            DeviceStateProcessingService = deviceStateProcessingService;
            RulesService2 = rulesService2;
        }

        private IMsDbContextFactory MsDbContextFactory { get; }
        public IDataReportingService DataReportingService { get; set; }
        public IDeviceStateProcessingService DeviceStateProcessingService { get; set; }
        private IRulesService2 RulesService2 { get; }

        public async Task Execute(IJobExecutionContext jobExecutionContext)
        {
            var ruleId = jobExecutionContext.JobDetail.JobDataMap.GetIntValue(RuleIdKey);
            // The filter limits the run to this one rule and records Scheduled as the reason for
            // the run.
            var filter = new RuleFilters()
            {
                ruleIds = new List<int>() { ruleId },
                initiator = new RuleRunInitiator(RunRuleReason.Scheduled),
            };

            // Exceptions from the rule run are not caught here, so they reach Quartz.
            await RulesService2.RunRulesAsync(filter);
        }
    }
}
