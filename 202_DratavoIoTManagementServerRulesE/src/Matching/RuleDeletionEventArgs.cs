/*
 * Event data that carries a rule id, which can only be set within this assembly.
 */
using System;

namespace Dratavo.IoT.ManagementServer.Rules.Engine.Matching
{
	public class RuleDeletionEventArgs : EventArgs
	{
		internal int RuleId { get; set; }
	}
}
