/*
 * Declares a factory that builds an IRule trigger from an id, a rule context and optional time
 * settings.
 */
using Dratavo.IoT.RuleEngine.Rule;
using System.Collections.Generic;

namespace Dratavo.IoT.ManagementServer.Rules.Engine
{
    public interface ITriggerFactory
    {
        IRule CreateTrigger(string id, RuleEngine.RuleContext.IRuleContext context, string timeZoneId = null, List<TimeInterval> timeIntervals = null);
    }
}
