/*
 * Holds one named property's rule expressions under a Profile and parses incoming strings into T.
 * The constructor subscribes DeleteRuleAssociations to the filter's RuleDeletionEvent, so a
 * deleted rule reaches every property still subscribed. Subclasses unsubscribe and call
 * CallParentPrune once they hold no expressions, which removes this property from its Profile by
 * name.
 */
using System.Reflection;
using log4net;

namespace Dratavo.IoT.ManagementServer.Rules.Engine.Matching.Elements
{
    internal interface IProperty
    {
        void DeleteRuleAssociations(object sender, RuleDeletionEventArgs e);
        void AddRuleExpression(int ruleId, RuleEngine.ExpressionEvaluator.Expressions.IExpression expression);
        void IncomingStateUpdate(string propertyUpdateValue);
        void ClearAssignment();
    }

    internal abstract class AbstractProperty<T> : IProperty where T : System.IComparable
    {
        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IProfile profile;
        private readonly string property;

        public abstract void DeleteRuleAssociations(object sender, RuleDeletionEventArgs e);
        public abstract void IncomingStateUpdate(string propertyUpdateValue);
        public abstract void AddRuleExpression(int ruleId, RuleEngine.ExpressionEvaluator.Expressions.IExpression expression);
        public abstract void ClearAssignment();

        protected AbstractProperty(IRuleFilter ruleFilter, IProfile profile, string property)
        {
            this.RuleFilter = ruleFilter;
            this.profile = profile;
            this.property = property;

            // Because DeleteRuleAssociations is abstract, this subscription binds the subclass
            // override.
            ruleFilter.RuleDeletionEvent += this.DeleteRuleAssociations;
        }

        protected IRuleFilter RuleFilter { get; }

        protected void CallParentPrune()
        {
            this.profile.PruneChild(property);
        }

        /// <summary>
        /// Parsing rules come wholly from the filter's RuleValidationHelper; both subclasses treat
        /// false as a bad value and leave their expressions untouched.
        /// </summary>
        protected bool TryGetValue(string value, out T result)
        {
            return this.RuleFilter.RuleValidationHelper.TryConvertStringValue(value, out result);
        }
    }
}
