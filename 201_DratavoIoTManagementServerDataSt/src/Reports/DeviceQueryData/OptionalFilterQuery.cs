/*
 * Holds optional report filter values: a rule id, a start and end time that stay null when unset,
 * and bounds for named properties.
 */
using System;

namespace Dratavo.IoT.ManagementServer.DataStructures.Reports.DeviceQueryData
{
    public class OptionalFilterQuery
    {
        public int? RuleId { get; set; }

        public DateTimeOffset? StartTime { get; set; }

        public DateTimeOffset? EndTime { get; set; }

        public Property[] Properties { get; set; }
    }

    public class Property
    {
        public string PropertyName { get; set; }
        /// <summary>
        /// Max and Min are plain strings, not numbers.
        /// </summary>
        public string Max { get; set; }
        public string Min { get; set; }
    }
}
