/*
 * Pairs a condition expression with the rules to run when it is true or false, and reports whether
 * any of these parts references a given property.
 */
using Dratavo.IoT.ManagementServer.Rules.Engine2.Expressions;

namespace Dratavo.IoT.ManagementServer.Rules.Engine2;

/// <summary>
///     condition found in condition block expression
/// </summary>
internal class ConditionBlock
{
    public IExpression rootExpression;
    public Rule thenBlock;
    public Rule elseBlock;

    /// <summary>
    /// Checks the expression, then the then-block, then the else-block, returning at the first
    /// match; null parts are skipped, so if all three are null the result is false.
    /// </summary>
    public bool UsesProperty(string propertyId)
    {
        if (rootExpression != null)
        {
            if (rootExpression.UsesProperty(propertyId))
            {
                return true;
            }
        }

        if (thenBlock != null)
        {
            if (thenBlock.UsesProperty(propertyId))
            {
                return true;
            }
        }

        if (elseBlock != null)
        {
            if (elseBlock.UsesProperty(propertyId))
            {
                return true;
            }
        }

        return false;
    }
}
