/*
 * Combines child expressions with AND or OR, evaluating them in list order and stopping as soon as
 * the outcome is fixed. Child results are folded through ExpressionEvalResult, so a child ERROR is
 * treated as FALSE at this level.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Dratavo.IoT.ManagementServer.Rules.Engine2.Expressions
{
    internal class LogicExpression : IExpression
    {
        public string operation;

        public List<IExpression> parts = new List<IExpression>();

        public LogicExpression(string op)
        {
            // Stored in upper case, so "and" or "or" in any letter case matches the checks in
            // EvaluateExpression.
            operation = op.ToUpper();
        }

        public void AddExpression(IExpression part)
        {
            parts.Add(part);
        }

        public ExpressionEvalResult EvaluateExpression(RuleEvalContext rec, ExpressionDebugTree debugTree)
        {
            if (debugTree != null)
            {
                debugTree.PushNew();
                debugTree.SetType("LogicExpression " + operation);
            }

            // With no parts, AND gives TRUE and OR gives FALSE.
            ExpressionEvalResult evalResult = new ExpressionEvalResult(operation == "AND");

            foreach (IExpression part in parts)
            {
                var result = part.EvaluateExpression(rec, debugTree);
                // AND breaks on the first child that is not TRUE, so later children are not
                // evaluated. OR breaks on the first TRUE.
                if (operation == "AND")
                {
                    evalResult.AndWith(result);
                    if (evalResult.result == ExpressionEvalResultEnum.TRUE)
                        continue;
                    break;
                }
                if (operation == "OR")
                {
                    evalResult.OrWith(result);
                    if (evalResult.result != ExpressionEvalResultEnum.FALSE)
                        break;
                }
            }

            if (debugTree != null)
            {
                debugTree.SetResult(evalResult.result);
                debugTree.Pop();
            }

            return evalResult;
        }

        public bool UsesProperty(string propertyId)
        {
            foreach (IExpression part in parts)
            {
                if (part.UsesProperty(propertyId))
                    return true;
            }
            return false;
        }

        public override string ToString()
        {
            StringBuilder sw = new StringBuilder();
            for (int i = 0; i < parts.Count; i++)
            {
                sw.Append(parts[i].ToString());
                if (i < parts.Count - 1)
                {
                    // Parts are joined by the operation with a space on each side, e.g. "(D1.a >
                    // 2) AND (D1.b == on)".
                    sw.Append($" {operation} ");
                }
            }

            return sw.ToString();
        }
    }
}
