using Dratavo.IoT.RuleEngine.Triggers;
using Dratavo.IoT.RuleEngine.Triggers.Expressions;
using Dratavo.IoT.RuleEngine.Triggers.Schedules;
using System;
using System.Collections.Generic;
using Dratavo.IoT.RuleEngine.ExpressionEvaluator.Logic;

namespace Dratavo.IoT.RuleEngine.Rule
{
    /// <summary>
    /// The purpose of Rule class is to define rules' condition. All the rules are comprised of these
    /// rule conditions, as well as some additional variables/methods. Other modules interact with rules,
    /// so that is also one of the main functionalities of rules.
    /// </summary>
    internal class Rule : IRule
    {
        /// <summary>
        /// This event is raised whenever rule fires.
        /// </summary>
        public event EventHandler RuleFired;
        /// <summary>
        /// This is a unique identifier for the rule.
        /// </summary>
        public string Id { get; }
        /// <summary>
        /// This property returns the IRuleCondition of a rule.
        /// </summary>
        public IRuleCondition Condition { get; }
        /// <summary>
        /// Time zone of a rule
        /// </summary>
        public string TimeZoneId { get; }
        /// <summary>
        /// Time intervals of a rule
        /// </summary>
        public List<TimeInterval> TimeIntervals { get; }

        /// <summary>
        /// This rule class constructor takes an id of the rule you are building, RuleContext
        /// object and condition. RuleContext is the finite data class, that contains information about
        /// the rule (on which schedule does that fire or what kind of an expression does that have).
        /// Rule's Condition is just a rule, that you have to pass to the Rule constructor to
        /// construct an actual rule. The rule's condition is of the IRuleCondition type.
        /// The rule's condition contains at least one possible execution condition, or one schedule or
        /// event to listen to.
        /// </summary>
        /// <param name="id"> Rule's unique identifier.</param>
        /// <param name="triggerFactory"> </param>
        /// <param name="condition">Rule's condition is a union type, it is either a schedule, an expression
        /// or an event.</param>
        /// <param name="isTransition"> If this flag is true, the rule is ran only once, the moment expression
        /// returns a true status.</param>
        /// <param name="timeZoneId">Rule's timezone.If this is null, takes the TargetUser's timezone.</param>
        /// <param name="timeIntervals">List of timeIntervals.</param>
        internal Rule(string id, ITriggerFactory triggerFactory, IRuleCondition condition, bool isTransition,
            string timeZoneId = null, List<TimeInterval> timeIntervals = null)
        {
            // Id and Condition must be set before CreateTriggers, which reads both of them.
            Id = id;
            Condition = condition;
            CreateTriggers(triggerFactory, timeZoneId, timeIntervals);
            // A new rule starts flagged, so the first ReevaluateExpressionAndFireIfTrue call
            // evaluates instead of returning NotApplicable.
            IsExpressionInNeedOfReEvaluation = true;
            isTransitionRule = isTransition;
            TimeZoneId = timeZoneId;
            TimeIntervals = timeIntervals;
        }

        /// <summary>
        /// This flag is used to identify the result of the last evaluation.
        /// If there has been no evaluation, it is false.
        /// </summary>
        public bool WasTransitionLastEvalTrue { get; set; }
        /// <summary>
        /// Indicates if rule expression is in need of reevaluation. If it is, it makes no
        /// sense to evaluate the expression again (because of performance, this reevaluation
        /// effort is put out to be done on another thread, the moment expression content
        /// is changed.)
        /// </summary>
        public bool IsExpressionInNeedOfReEvaluation { get; set; }

        /// <summary>
        /// Either trigger stays null when the condition lacks a schedule or an expression. A rule
        /// with only an event has neither.
        /// </summary>
        private Triggers.Schedules.IScheduledTrigger scheduledTrigger;
        private Triggers.Expressions.IExpressionTrigger expressionTrigger;
        private bool isTransitionRule;
        /// <summary>
        /// OnExpressionTriggerFired writes this during an evaluation, and
        /// ReevaluateExpressionAndFireIfTrue returns it afterwards.
        /// </summary>
        private RuleEvalResult ruleEvalResult;

        /// <summary>
        /// This method starts the rule and makes it scheduled or ready for evaluation.
        /// </summary>
        public void Start(bool initialTransitionEvalValue = false)
        {
            scheduledTrigger?.Start();
            expressionTrigger?.Start();
            // Passing true means a transition rule, handled through OnExpressionTriggerFired, will
            // not fire until an evaluation has set this flag back to false.
            WasTransitionLastEvalTrue = initialTransitionEvalValue;
        }

        /// <summary>
        /// This method stops the rule and makes it unavailable for future execution.
        /// </summary>
        public void Stop()
        {
            scheduledTrigger?.Stop();
            expressionTrigger?.Stop();
        }

        /// <summary>
        /// This method deletes the rule from the scheduler stack and makes future scheduling
        /// possible for rest of the rules.
        /// </summary>
        public void Delete()
        {
            scheduledTrigger?.Delete();
            expressionTrigger?.Delete();
        }

        /// <summary>
        /// Manually evaluates expression of a rule, and if its result
        /// is true and if expression is flagged to be in need of reevaluation
        /// with it's update, sets a flag that the expression has been reevaluated.
        /// </summary>
        public RuleEvalResult ReevaluateExpressionAndFireIfTrue()
        {
            // Nothing has changed since the last evaluation or firing, so nothing is evaluated.
            if (!IsExpressionInNeedOfReEvaluation)
            {
                return RuleEvalResult.NotApplicable;
            }

            // This is the default when the handler does not run during the evaluation. If the
            // handler does run, it overwrites this value.
            ruleEvalResult = RuleEvalResult.RuleFailed;

            // The flag is cleared before evaluating, so an ExpressionUpdated call that arrives
            // during the evaluation is kept.
            IsExpressionInNeedOfReEvaluation = false;

            // The value is null when the rule has no expression trigger, and the flag below then
            // becomes false.
            bool? evalResult = expressionTrigger?.EvaluateAndTriggerIfTrue();
            // The flag is written after the handler ran, so the handler compared against the
            // previous evaluation. A false then a true evaluation fires with
            // RulePassedAndTransition; a true then a true gives RulePassedButNoTransition.
            WasTransitionLastEvalTrue = evalResult ?? false;

            return ruleEvalResult;
        }

        /// <summary>
        /// Once the rule's condition is the event, this method might be called
        /// from outside environment and will take the action afterwards.
        /// </summary>
        public void TriggerEvent()
        {
            //This flag is checked just to ensure the rule has an event type in
            //its condition as expected.
            if (Condition.IsEventTriggered)
            {
                // This route skips the reevaluation flag, the transition flag and the returned
                // result. An expression, if present, still has to evaluate to True.
                EvaluateTriggerAndFire();
            }
        }

        /// <summary>
        /// This method might be called externally - from the module that has access to
        /// the expression/rule, and after some updates to the expression has been made.
        /// this method should be called, just to mark expression as updated, which
        /// affects the further reevaluations of the expression (since it inherits the IEvaluatable
        /// interface, it has the cache mechanism, which reevaluates the expression only if is has
        /// been updated).
        /// </summary>
        public void ExpressionUpdated()
        {
            // This only marks the rule. The evaluation happens on the next
            // ReevaluateExpressionAndFireIfTrue call.
            IsExpressionInNeedOfReEvaluation = true;
        }

        /// <summary>
        /// This method is called when expression trigger is fired.
        /// </summary>
        private void OnExpressionTriggerFired(object sender, EventArgs e)
        {
            // Outside the time windows, the result is recorded and the rule never fires,
            // transition or not. For EventArgs of another type, the as cast gives null, the
            // comparison is false, and processing goes on.
            if ((e as RuleFiredEventArgs)?.RuleEvalResult == RuleEvalResult.RulePassedButTimeConditionNotMet)
            {
                ruleEvalResult = RuleEvalResult.RulePassedButTimeConditionNotMet;
                return;
            }

            //if the rule is triggered on a schedule or an event, this step is skipped.
            if (scheduledTrigger != null || Condition.IsEventTriggered)
            {
                // Schedule and event rules fire only through EvaluateTriggerAndFire, where the
                // expression acts just as a guard. Here ruleEvalResult keeps its earlier value.
                return;
            }

            if (isTransitionRule)
            {
                // The rule fires only on a change from false to true.
                if (!WasTransitionLastEvalTrue)
                {
                    FireRule();
                    ruleEvalResult = RuleEvalResult.RulePassedAndTransition;
                    return;
                }

                ruleEvalResult = RuleEvalResult.RulePassedButNoTransition;
                return;
            }

            // A rule without transition fires on every true evaluation that reaches this point.
            FireRule();
            ruleEvalResult = RuleEvalResult.RulePassed;
        }

        /// <summary>
        /// Whenever a schedule event gets fired, this method is initialized with the
        /// corresponding subscription (since schedule object inherits the Ievaluatable
        /// interface.When the trigger of the schedule gets fired, we reevaluate it
        /// using previously mentioned design).
        /// </summary>
        private void OnScheduleTriggerFired(object sender, EventArgs e)
        {
            // This runs on every scheduled tick and evaluates the expression again, ignoring
            // IsExpressionInNeedOfReEvaluation.
            EvaluateTriggerAndFire();
        }


        /// <summary>
        /// This method evaluates the expressions, and if true, fires the rule.
        /// </summary>
        private void EvaluateTriggerAndFire()
        {
            if (expressionTrigger != null)
            {
                // Any result other than TernaryLogic.True suppresses firing.
                if (expressionTrigger.Expression.Evaluate() == TernaryLogic.True)
                {
                    FireRule();
                }
            }
            else
            {
                // With no expression, the schedule or event alone fires the rule.
                FireRule();
            }
        }

        /// <summary>
        /// Method raises on event, which lets the external subscriptions that the
        /// rule has been fired (supposed to take its action further).
        /// </summary>
        private void FireRule()
        {
            // After firing, ReevaluateExpressionAndFireIfTrue returns NotApplicable until
            // ExpressionUpdated is called.
            IsExpressionInNeedOfReEvaluation = false;

            var eventArgs = new RuleFiredEventArgs { RuleKey = Id };
            // RuleEvalResult is left at its default, NotApplicable. Subscribers run synchronously
            // before FireRule returns.
            RuleFired?.Invoke(this, eventArgs);
        }

        private void CreateTriggers(ITriggerFactory triggerFactory, string timeZoneId = null,
            List<TimeInterval> timeIntervals = null)
        {
            // A condition may have both a schedule and an expression. The handlers are attached
            // here, before any Start, so no firing is missed.
            if (Condition.Schedule != null)
            {
                scheduledTrigger = triggerFactory.CreateScheduledTrigger(Id, Condition.Schedule);
                scheduledTrigger.TriggerFired += OnScheduleTriggerFired;
            }

            if (Condition.Expression != null)
            {
                // The expression trigger receives this rule while the constructor is still
                // running.
                expressionTrigger = triggerFactory.CreateExpressionTrigger(this, Condition.Expression, timeZoneId, timeIntervals);
                expressionTrigger.TriggerFired += OnExpressionTriggerFired;
            }
        }
    }
}
