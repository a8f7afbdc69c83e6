/*
 * Pairs a time-zone id with a list of time intervals, the same two inputs
 * TimeConditionEvaluator.Evaluate takes.
 */
using System.Collections.Generic;
using Dratavo.Connect.ManagementServer.Services.Rules.TimeConditions;

namespace Dratavo.Connect.ManagementServer.Services.Rules
{
    internal class WhenClause
    {
        public string timeZoneId;
        public List<TimeInterval> TimeIntervals;
    }
}
