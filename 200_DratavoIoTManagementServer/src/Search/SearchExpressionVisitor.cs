/*
 * Turns a text search query into an expression tree that filters Device objects. The constructor
 * lexes and parses the query once with ANTLR, swapping the default error listeners for custom
 * ones, and keeps the root expression node. GetQueryExpression then walks that parse tree
 * recursively. Bracketed nodes unwrap, AND and OR nodes build both sides and join them under one
 * shared parameter, and atoms compare one device property with a quoted string. Unrecognized
 * nodes, operators or variables throw FailedOperationException.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

using Antlr4.Runtime;

using Dratavo.IoT.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.IoT.ManagementServer.Search.Autogen;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.ManagementServer.Search
{
    public class SearchExpressionVisitor
    {
        private readonly SearchExpressionParser.ExpressionContext expressionContext;

        public SearchExpressionVisitor(string searchQuery)
        {
            var lexer = new SearchExpressionLexer(new AntlrInputStream(searchQuery));

            // Removing the default listeners first means lexing errors are reported only through
            // LexerErrorListener.
            lexer.RemoveErrorListeners();
            lexer.AddErrorListener(new LexerErrorListener());

            var parser = new SearchExpressionParser(new CommonTokenStream(lexer));

            parser.RemoveErrorListeners();
            parser.AddErrorListener(new ParserErrorListener());

            // The parse tree is built only once, here. Each GetQueryExpression call walks it again
            // and builds a new expression tree.
            expressionContext = parser.expression();
        }

        public Expression<Func<Device, bool>> GetQueryExpression()
        {
            return GetQueryExpression(expressionContext);
        }

        private Expression<Func<Device, bool>> GetQueryExpression(SearchExpressionParser.ExpressionContext context)
        {
            // The checks run in order. A bracketed node just unwraps its first inner expression,
            // so "(a)" gives the same lambda as "a".
            if (context.LBRACKET() != null)
            {
                return GetQueryExpression(context.expression(0));
            }

            if (context.AND() != null)
            {
                return GetBinaryQueryExpression(context.expression(0), context.expression(1), true);
            }

            if (context.OR() != null)
            {
                return GetBinaryQueryExpression(context.expression(0), context.expression(1), false);
            }

            if (context.atom() != null)
            {
                return GetAtomicQueryExpression(context.atom());
            }

            throw new FailedOperationException(ErrorCode.InvalidSearchQueryUnrecognized);
        }

        private Expression<Func<Device, bool>> GetAtomicQueryExpression(SearchExpressionParser.AtomContext context)
        {
            Expression<Func<Device, string>> variableExpression = GetVariableExpression(context.variable());
            // The STRING token text still carries its double quotes. Trim strips every leading and
            // trailing quote, so "abc" in quotes becomes abc.
            ConstantExpression value = Expression.Constant(context.value().STRING().GetText().Trim('"'));

            Expression body;
            if (context.op().EQUALS() != null)
            {
                body = Expression.Equal(variableExpression.Body, value);
            }
            else if (context.op().NOTEQUALS() != null)
            {
                body = Expression.NotEqual(variableExpression.Body, value);
            }
            else if (context.op().CONTAINS() != null)
            {
                // When the expression is compiled and run in memory, this is an ordinal,
                // case-sensitive substring test, and a null property value throws
                // NullReferenceException.
                MethodInfo method = typeof(string).GetMethod("Contains", new[] { typeof(string) });

                body = Expression.Call(variableExpression.Body, method, value);
            }
            else
            {
                throw new FailedOperationException(ErrorCode.InvalidSearchQueryNotSupportedOperation);
            }

            // The variable lambda's own parameter is reused so the new body and the lambda refer
            // to the same ParameterExpression.
            return Expression.Lambda<Func<Device, bool>>(body, variableExpression.Parameters);
        }

        private Expression<Func<Device, string>> GetVariableExpression(SearchExpressionParser.VariableContext context)
        {
            if (context.DEVICENAME() != null)
            {
                return device => device.Name;
            }

            if (context.DEVICEDESCRIPTION() != null)
            {
                return device => device.Description;
            }

            if (context.DEVICEFLAG() != null)
            {
                // Status is matched through its ToString() text, so the query value must equal
                // that text exactly.
                return device => device.Status.ToString();
            }

            if (context.DEVICETYPENAME() != null)
            {
                return device => device.DeviceType.Name;
            }

            if (context.PROTOCOLGATEWAYNAME() != null)
            {
                return device => device.ProtocolInstance.ProtocolToProtocolAdapter == null ? null : device.ProtocolAdapter.Name;
            }

            if (context.PROTOCOLNAME() != null)
            {
                return device => device.Protocol.Name;
            }

            if (context.PROTOCOLINSTANCENAME() != null)
            {
                return device => device.ProtocolInstance.Name;
            }

            throw new FailedOperationException(ErrorCode.InvalidSearchQueryNotSupportedVariable);
        }

        private Expression<Func<Device, bool>> GetBinaryQueryExpression(
            SearchExpressionParser.ExpressionContext context1,
            SearchExpressionParser.ExpressionContext context2,
            bool and)
        {
            // Each side's lambda has its own parameter. Both are replaced with this one so the
            // joined body refers to a single parameter; otherwise the combined lambda could not be
            // compiled.
            ParameterExpression parameter = Expression.Parameter(typeof(Device));

            Expression<Func<Device, bool>> lambda1 = GetQueryExpression(context1);
            Expression<Func<Device, bool>> lambda2 = GetQueryExpression(context2);

            Expression body1 = new ReplaceExpressionVisitor(lambda1.Parameters[0], parameter).Visit(lambda1.Body);
            Expression body2 = new ReplaceExpressionVisitor(lambda2.Parameters[0], parameter).Visit(lambda2.Body);

            // AndAlso and OrElse short-circuit: with OR, the right side is skipped when the left
            // is true, and with AND, it is skipped when the left is false.
            Expression body = and ? Expression.AndAlso(body1, body2) : Expression.OrElse(body1, body2);

            return Expression.Lambda<Func<Device, bool>>(body, parameter);
        }

        /// <summary>
        /// Rebuilds an expression tree with one node, matched by reference, swapped for another.
        /// </summary>
        private class ReplaceExpressionVisitor : ExpressionVisitor
        {
            private readonly Expression oldExpression;
            private readonly Expression newExpression;

            public ReplaceExpressionVisitor(Expression oldExpression, Expression newExpression)
            {
                this.oldExpression = oldExpression;
                this.newExpression = newExpression;
            }

            public override Expression Visit(Expression node)
            {
                // Only the exact same instance is replaced, and the replacement itself is not
                // visited further. Every other node is visited and rebuilt as usual.
                return node == oldExpression ? newExpression : base.Visit(node);
            }
        }
    }
}
