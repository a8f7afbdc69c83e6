using Dratavo.IoT.RuleEngine.ExpressionEvaluator.Expressions;
using Dratavo.IoT.RuleEngine.JobScheduler;
using System;

namespace Dratavo.IoT.RuleEngine.Rule
{
    /// <summary>
    /// IRule interface is the main interface that defines the rule type.
    /// It is separated from Rule class, so that it will be possible to
    /// re-structure the Rule class in the future.
    /// </summary>
    public interface IRule
    {
        /// Rule class`s events
        event EventHandler RuleFired;

        /// Rule class`s properties
        string Id { get; }
        /// <summary>
        /// Both flags are settable from outside. Setting WasTransitionLastEvalTrue decides whether
        /// the next true evaluation fires a transition rule.
        /// </summary>
        bool IsExpressionInNeedOfReEvaluation { get; set; }
        bool WasTransitionLastEvalTrue { get; set; }
        IRuleCondition Condition { get; }

        /// Rule class`s methods
        void Start(bool initialTransitionEvalValue = false);
        void Stop();
        void Delete();
        /// <summary>
        /// This returns the outcome of the evaluation. NotApplicable means it was skipped.
        /// </summary>
        RuleEvalResult ReevaluateExpressionAndFireIfTrue();
        void TriggerEvent();
        void ExpressionUpdated();
    }
}
