/*
 * Tracks the single-valued expressions that rules place on one property, keyed by rule id, and
 * feeds them parsed values of type T. Each incoming string is parsed once and pushed to every
 * expression of every rule; a value that fails to parse is logged and changes nothing. With a
 * device id, a newly added expression is also seeded with the device's current value. When the
 * last rule's expressions are deleted, the property unsubscribes and prunes itself from its
 * profile.
 */
using System;
using System.Collections.Generic;
using Dratavo.IoT.RuleEngine.ExpressionEvaluator.Expressions.Basic;

namespace Dratavo.IoT.ManagementServer.Rules.Engine.Matching.Elements
{
    internal class Property<T> : AbstractProperty<T> where T : System.IComparable
    {
        /// <summary>
        /// One rule may hold several expressions on the same property, so each rule id maps to a
        /// list.
        /// </summary>
        private Dictionary<int, List<IBasicSingularExpression<T>>> RuleExpressions { get; } =
            new Dictionary<int, List<IBasicSingularExpression<T>>>();

        internal Property(IRuleFilter ruleFilter, IProfile profile, int? deviceId, string property) : base(ruleFilter, profile, property)
        {
            if (deviceId != null)
            {
                // Without a device id this stays null, and AddRuleExpression then skips seeding.
                GetValueFunction = () => this.RuleFilter.RuleEvaluationHelper.GetValue((int)deviceId, property);
            }
        }

        private Func<string> GetValueFunction { get; set; }

        public override void DeleteRuleAssociations(object sender, RuleDeletionEventArgs e)
        {
            // Remove returns false for a rule that has nothing here, so other rules' deletions do
            // nothing. The handler is detached before pruning, so a pruned property gets no
            // further events.
            if (this.RuleExpressions.Remove(e.RuleId) && this.RuleExpressions.Count == 0)
            {
                this.RuleFilter.RuleDeletionEvent -= DeleteRuleAssociations;
                CallParentPrune();
            }
        }

        public override void AddRuleExpression(int ruleId, RuleEngine.ExpressionEvaluator.Expressions.IExpression expression)
        {
            var single = expression as IBasicSingularExpression<T>;

            if (single != null)
            {
                List<IBasicSingularExpression<T>> expressions;
                if (!this.RuleExpressions.TryGetValue(ruleId, out expressions))
                {
                    expressions = new List<IBasicSingularExpression<T>>();
                    this.RuleExpressions.Add(ruleId, expressions);
                }

                expressions.Add(single);

                if (this.GetValueFunction != null)
                {
                    this.UpdateExpression(single);
                }
            }
            else
            {
                // Any expression that is not an IBasicSingularExpression<T> is rejected and
                // nothing is stored.
                throw new InvalidOperationException(
                    $"Invalid expression type in rule:{ruleId}, expecting numeric expression");
            }
        }

        public override void ClearAssignment()
        {
            foreach (var expressionList in this.RuleExpressions.Values)
            {
                expressionList.ForEach(
                    x =>
                    {
                        x.ClearAssignment();
                    });
            }
        }

        public override void IncomingStateUpdate(string propertyUpdateValue)
        {
            T value;
            // For example, with T as int, "42" becomes 42 for all expressions, while "abc" fails
            // and is only logged.
            if (TryGetValue(propertyUpdateValue, out value))
            {
                foreach (var expressionList in this.RuleExpressions.Values)
                {
                    expressionList.ForEach(
                        x =>
                        {
                            x.UpdateValue(value);
                        });
                }
            }
            else
            {
                Log.Error("Invalid incoming value update");
            }
        }

        /// <summary>
        /// This solely to achieve parity between the entity sub-property-expression lists comparison values and the actual state.
        /// It's necessary if the typical trigger-fired state update occurs before the entity sub-property-expression lists are created.
        /// </summary>
        private void UpdateExpression(IBasicSingularExpression<T> expression)
        {
            T value;
            // If the current value does not parse, the expression is left without a value until a
            // later update.
            if (this.TryGetValue(this.GetValueFunction(), out value))
            {
                expression.UpdateValue(value);
            }
        }
    }
}
