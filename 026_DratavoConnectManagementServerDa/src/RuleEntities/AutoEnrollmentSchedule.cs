using System;

namespace Dratavo.Connect.ManagementServer.DataStructures.RuleEntities
{
    /// <summary>
    /// When the device search of an enrollment rule runs: from StartDateTime every FrequencyInMinutes.
    /// </summary>
    public class AutoEnrollmentSchedule : IDatabaseEntity
    {
        public int Id { get; set; }

        public int EnrollmentRuleId { get; set; }

        public int FrequencyInMinutes { get; set; }

        public DateTimeOffset StartDateTime { get; set; }

        public bool IsDisabled { get; set; }

        public bool HasRun { get; set; }

        public string SearchParametersJson { get; set; }
    }
}
