/*
 * Stores one rule firing at a timestamp, with a link back to its rule and the action results
 * logged under this entry.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Dratavo.IoT.ManagementServer.DataStructures.RuleEntities
{
	public class RuleHistory : IDatabaseEntity
	{
		public int Id { get; set; }
		public int RuleId { get; set; }
		public DateTimeOffset TimeStamp { get; set; }
		public string ActionMessage { get; set; }

		public virtual Rule Rule { get; set; }
		public virtual ICollection<ActionResultHistories> ActionResultHistories { get; set; }
	}
}
