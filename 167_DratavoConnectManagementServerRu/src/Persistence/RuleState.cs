using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.ManagementServer.Rules.Engine2.Utility;

namespace Dratavo.Connect.ManagementServer.Rules.Engine2.Persistence
{
	/// <summary>
	/// Point of persistence for certain run time metadata about our rules.
	/// </summary>
	public class RuleState
	{
		public string? ruleTransitionState;
		public bool isActive = false;
		public DateTimeOffset? lastFired;

		public override string ToString()
		{
			// Only reports whether any transition state is stored, not its content.
			bool transitionState = !string.IsNullOrEmpty(ruleTransitionState);

			return $"active:{isActive} lastFired:{lastFired.ToStringISO()} transitionState:{transitionState}";
        }
    }
}
