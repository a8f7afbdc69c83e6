using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.ManagementServer.Rules.Engine2.Utility;

namespace Dratavo.IoT.ManagementServer.Rules.Engine2.Persistence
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

	/// <summary>
	/// Mirrors the rule structure: one entry per action, per condition and for Each, in parse
	/// order.
	/// </summary>
	internal class RuleTransitionState
	{
		public List<JsonDefinitions.TransitionState>? actionStates;
		public List<ConditionState>? conditionStates;
		public EachState? eachState;
		
		public void AddAction(JsonDefinitions.TransitionState transitionState)
		{
			actionStates ??= new();
			actionStates.Add(transitionState);
		}

		public ConditionState AddCondition()
		{
			conditionStates ??= new();
			var state = new ConditionState();
			conditionStates.Add(state);

			return state;
		}

		public EachState AddEach()
		{
			// A rule holds at most one Each, so this replaces any earlier one instead of adding to
			// it.
			eachState = new();
			return eachState;
		}
	}

	internal class ConditionState
	{
		/// <summary>
		/// THEN state always exists; ELSE state is created only when needed.
		/// </summary>
		public RuleTransitionState ThenRule = new();
		public RuleTransitionState? ElseRule;

	}

	internal class EachState
	{
		/// <summary>
		/// Each device in the loop keeps its own separate nested state.
		/// </summary>
		public Dictionary<int, RuleTransitionState> deviceIdToRuleState = new();
	}
}
