/*
 * Reports whether a property is in the changed-property set carried by the current evaluation's
 * rule filters, returning TRUE or FALSE and never ERROR. It ignores the device id and never reads
 * the device cache, so it reflects only what the caller recorded as changed.
 */
using System.Reflection;
using Dratavo.Connect.ManagementServer.Rules.Engine2.Expressions;

namespace Dratavo.Connect.ManagementServer.Rules.Engine2.Expressions
{
    internal class DevicePropHasChangedExpression : IExpression
    {
        private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        public string propertyId;

        public DevicePropHasChangedExpression(string propertyId)
        {
            this.propertyId = propertyId;
        }

        public ExpressionEvalResultEnum EvaluateExpression(int deviceId, RuleEvalContext rec)
        {
            // A null set counts as no change and gives FALSE.
            if (rec.ruleFilters.changedProperties != null && rec.ruleFilters.changedProperties.Contains(propertyId))
            {
                return ExpressionEvalResultEnum.TRUE;
            }

            return ExpressionEvalResultEnum.FALSE;
        }

        public bool UsesProperty(string propertyId)
        {
            return propertyId == this.propertyId;
        }

        public override string ToString()
        {
            return "(" + propertyId + " has changed)";
        }
    }
}
