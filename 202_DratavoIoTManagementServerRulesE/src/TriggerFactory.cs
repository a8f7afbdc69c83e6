/*
 * Implements ITriggerFactory by passing each trigger request to the TriggerEngine supplied at
 * construction, so all rule creation happens in that engine.
 */
using Dratavo.IoT.ManagementServer.Rules.Contracts;
using Dratavo.IoT.RuleEngine;
using Dratavo.IoT.RuleEngine.Rule;
using Dratavo.IoT.RuleEngine.RuleContext;
using System.Collections.Generic;

namespace Dratavo.IoT.ManagementServer.Rules.Engine
{
	public class TriggerFactory : ITriggerFactory
	{
		private readonly TriggerEngine triggerEngine;

		public TriggerFactory(TriggerEngine triggerEngine)
		{
			this.triggerEngine = triggerEngine;
		}

		public IRule CreateTrigger(string id, IRuleContext context, string timeZoneId = null, List<TimeInterval> timeIntervals = null)
		{
			// The time zone and the interval list default to null and are passed on unchanged.
			return triggerEngine.CreateRule(id, context, timeZoneId, timeIntervals);
		}
	}
}
