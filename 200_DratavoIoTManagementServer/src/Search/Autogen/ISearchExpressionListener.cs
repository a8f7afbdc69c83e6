using System;
using System.CodeDom.Compiler;
using Antlr4.Runtime.Misc;
using Antlr4.Runtime.Tree;

namespace Dratavo.IoT.ManagementServer.Search.Autogen
{
    /// <summary>
    /// This interface defines a complete listener for a parse tree produced by
    /// <see cref="SearchExpressionParser"/>.
    /// </summary>
    [GeneratedCode("ANTLR", "4.6.4")]
    [CLSCompliant(false)]
    public interface ISearchExpressionListener : IParseTreeListener
    {
        /// <summary>
        /// Enter a parse tree produced by <see
        /// cref="SearchExpressionParser.expression"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterExpression([NotNull] SearchExpressionParser.ExpressionContext context);
        /// <summary>
        /// Exit a parse tree produced by <see
        /// cref="SearchExpressionParser.expression"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitExpression([NotNull] SearchExpressionParser.ExpressionContext context);
        /// <summary>
        /// Enter a parse tree produced by <see
        /// cref="SearchExpressionParser.atom"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterAtom([NotNull] SearchExpressionParser.AtomContext context);
        /// <summary>
        /// Exit a parse tree produced by <see
        /// cref="SearchExpressionParser.atom"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitAtom([NotNull] SearchExpressionParser.AtomContext context);
        /// <summary>
        /// Enter a parse tree produced by <see
        /// cref="SearchExpressionParser.variable"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterVariable([NotNull] SearchExpressionParser.VariableContext context);
        /// <summary>
        /// Exit a parse tree produced by <see
        /// cref="SearchExpressionParser.variable"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitVariable([NotNull] SearchExpressionParser.VariableContext context);
        /// <summary>
        /// Enter a parse tree produced by <see
        /// cref="SearchExpressionParser.op"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterOp([NotNull] SearchExpressionParser.OpContext context);
        /// <summary>
        /// Exit a parse tree produced by <see
        /// cref="SearchExpressionParser.op"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitOp([NotNull] SearchExpressionParser.OpContext context);
        /// <summary>
        /// Enter a parse tree produced by <see
        /// cref="SearchExpressionParser.value"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterValue([NotNull] SearchExpressionParser.ValueContext context);
        /// <summary>
        /// Exit a parse tree produced by <see
        /// cref="SearchExpressionParser.value"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitValue([NotNull] SearchExpressionParser.ValueContext context);
        /// <summary>
        /// Enter a parse tree produced by <see
        /// cref="SearchExpressionParser.compileUnit"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterCompileUnit([NotNull] SearchExpressionParser.CompileUnitContext context);
        /// <summary>
        /// Exit a parse tree produced by <see
        /// cref="SearchExpressionParser.compileUnit"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitCompileUnit([NotNull] SearchExpressionParser.CompileUnitContext context);
    }
}
