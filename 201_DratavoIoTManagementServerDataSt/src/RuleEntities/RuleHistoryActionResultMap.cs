/*
 * Pairs a rule history entry with its action results so both travel together.
 */
using System.Collections.Generic;

namespace Dratavo.IoT.ManagementServer.DataStructures.RuleEntities
{
	public class RuleHistoryActionResultMap
	{
		public IEnumerable<ActionResultHistories> ActionResultHistories { get; set; }
		public RuleHistory RuleHistory { get; set; }
	}
}
