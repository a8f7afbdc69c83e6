/*
 * Tracks the list expressions that rules place on one property across a device group, a device
 * type, or both, keyed by rule id. Unlike Property<T>, it ignores the single incoming value and
 * re-reads every member's current value through a lookup chosen at construction, since one
 * device's update changes the whole set. Values are parsed into T, null entries are flagged as
 * unknowns, and the full list is pushed to each expression. Newly added expressions are seeded the
 * same way. When a rule's deletion leaves no expressions, the property unsubscribes and prunes
 * itself from its profile.
 */
using System;
using System.Collections.Generic;
using Dratavo.IoT.RuleEngine.ExpressionEvaluator.Expressions.Basic;

namespace Dratavo.IoT.ManagementServer.Rules.Engine.Matching.Elements
{
    internal class PropertyList<T> : AbstractProperty<T> where T : System.IComparable
    {
        /// <summary>
        /// Each rule id maps to all of that rule's list expressions on this property.
        /// </summary>
        private Dictionary<int, List<IBasicListExpression<T>>> RuleExpressions { get; } =
            new Dictionary<int, List<IBasicListExpression<T>>>();

        internal PropertyList(IRuleFilter ruleFilter, IProfile profile, int? groupId, int? typeId, string property) : base(ruleFilter, profile, property)
        {
            this.SetGetValuesFunction(groupId, typeId, property);
        }

        private Func<IEnumerable<string>> GetValuesFunction { get; set; }

        public override void DeleteRuleAssociations(object sender, RuleDeletionEventArgs e)
        {
            // Remove returns false for a rule that has nothing here, so other rules' deletions are
            // ignored.
            if (this.RuleExpressions.Remove(e.RuleId) && this.RuleExpressions.Count == 0)
            {
                this.RuleFilter.RuleDeletionEvent -= this.DeleteRuleAssociations;
                this.CallParentPrune();
            }
        }

        public override void AddRuleExpression(int ruleId, RuleEngine.ExpressionEvaluator.Expressions.IExpression expression)
        {
            var list = (expression as IBasicListExpression<T>);

            if (list != null)
            {
                List<IBasicListExpression<T>> expressions;
                if (!this.RuleExpressions.TryGetValue(ruleId, out expressions))
                {
                    expressions = new List<IBasicListExpression<T>>();
                    this.RuleExpressions.Add(ruleId, expressions);
                }

                expressions.Add(list);

                // Unlike Property<T>, seeding always happens, because the constructor either sets
                // GetValuesFunction or throws.
                this.UpdateExpression(list);
            }
            else
            {
                // Anything that is not an IBasicListExpression<T> is rejected before being stored.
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
            IList<T> values;
            bool hasUnknowns;
            // The passed value is unused; the whole group or type is read again.
            if (this.TryGetValues(this.GetValuesFunction(), out values, out hasUnknowns))
            {
                foreach (var expressionList in this.RuleExpressions.Values)
                {
                    expressionList.ForEach(
                        x =>
                        {
                            x.UpdateValues(values, hasUnknowns);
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
        private void UpdateExpression(IBasicListExpression<T> expression)
        {
            IList<T> values;
            bool hasUnknowns;
            if (this.TryGetValues(this.GetValuesFunction(), out values, out hasUnknowns))
            {
                expression.UpdateValues(values, hasUnknowns);
            }
        }

        private void SetGetValuesFunction(int? groupId, int? typeId, string property)
        {
            if (groupId == null && typeId == null)
            {
                throw new ArgumentException($"Group and type ids cannot both be null");
            }

            // The lookup is fixed here: when both ids are given the combined group-and-type lookup
            // is used, otherwise the lookup for whichever id is present.
            if (groupId != null && typeId != null)
            {
                GetValuesFunction = () => this.RuleFilter.RuleEvaluationHelper
                   .GetValuesForGroupAndType((int)groupId, (int)typeId, property);
            }
            else if (groupId != null)
            {
                GetValuesFunction = () => this.RuleFilter.RuleEvaluationHelper
                   .GetValuesForGroup((int)groupId, property);
            }
            else
            {
                GetValuesFunction = () => this.RuleFilter.RuleEvaluationHelper
                   .GetValuesForType((int)typeId, property);
            }
        }

        private bool TryGetValues(IEnumerable<string> values, out IList<T> result, out bool hasUnknowns)
        {
            // A null entry sets hasUnknowns and is skipped, while one unparseable entry fails the
            // whole read. For example, with T as int, ["3", null, "5"] gives [3, 5] with
            // hasUnknowns true, ["3", "x"] returns false, and an empty input gives an empty list
            // with no unknowns.
            hasUnknowns = false;
            result = new List<T>();
            foreach (var value in values)
            {
                if (value == null)
                {
                    hasUnknowns = true;
                }
                else
                {
                    T toAdd;
                    if (this.TryGetValue(value, out toAdd))
                    {
                        result.Add(toAdd);
                    }
                    else
                    {
                        // Returning early leaves result partly filled; both callers ignore it when
                        // the method returns false.
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
