/*
 * Turns a rule into an expression trigger: the constructor subscribes to the rule's fired event
 * and raises ExpressionTriggerFired with the rule's id each time it fires. Evaluate re-runs the
 * rule's expression under a lock, logs how long that took, and turns the three-way result into a
 * nullable bool.
 */
using Dratavo.IoT.RuleEngine;
using Dratavo.IoT.RuleEngine.Rule;
using System;
using System.Diagnostics;
using System.Reflection;

namespace Dratavo.IoT.ManagementServer.Rules.Engine
{
	public class ExpressionTriggerHandler : IExpressionTriggerHandler
	{
		private readonly IRule trigger;
		/// <summary>
		/// Held per instance, so it serializes evaluations of this one rule only, not across
		/// handlers.
		/// </summary>
		private readonly object evaluateLockObject = new object();//need to lock as rules framework not thread safe

		public ExpressionTriggerHandler(IRule trigger)
		{
			this.trigger = trigger;
			// Subscribing before Start can be called puts the handler in place for every later
			// firing.
			this.trigger.RuleFired += TriggerFired;
		}

		public event ExpressionTriggerFiringHandler ExpressionTriggerFired;

		public void Start()
		{
			trigger.Start(shouldSkipEvaluatingCurrentValue: false);
		}

		public void Delete()
		{
			trigger.Delete();
		}

		public bool? Evaluate(out string triggerId)
		{
			triggerId = trigger.Id;
			RuleEvalResult evalResult;
			lock (evaluateLockObject)
			{
				Stopwatch sw = new Stopwatch();
				sw.Start();
				evalResult = trigger.ReevaluateExpressionAndFireIfTrue();
				sw.Stop();
				Log.Debug($"evaluated rule {trigger.Id} in {sw.ElapsedMilliseconds}ms: {evalResult}");
			}
			// Unknown gives null, True gives true, and any other result gives false.
			return evalResult == RuleEvalResult.Unknown ? null : (bool?)(evalResult == RuleEvalResult.True);
		}

		public void ResetExpressionDirtyness()
		{
			// Clears the flag without evaluating anything.
			trigger.IsExpressionInNeedOfReEvaluation = false;
		}

		private void TriggerFired(object sender, EventArgs e)
		{
			FireExpressionTrigger();
		}

		private void FireExpressionTrigger()
		{
			RuleFiredEventArgs args = new RuleFiredEventArgs
			{
				RuleKey = trigger.Id
			};
			// With no subscribers the firing is silently dropped.
			ExpressionTriggerFired?.Invoke(args);
		}

		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
	}
}
