using System;
using System.CodeDom.Compiler;
using Antlr4.Runtime.Misc;
using Antlr4.Runtime.Tree;

namespace Dratavo.IoT.ManagementServer.Search.Autogen
{
    /// <summary>
    /// This interface defines a complete generic visitor for a parse tree produced
    /// by <see cref="SearchExpressionParser"/>.
    /// </summary>
    /// <typeparam name="Result">
    /// The return type of the visit operation. Use <see langword="void"/> for
    /// operations with no return type.
    /// </typeparam>
    [GeneratedCode("ANTLR", "4.6.4")]
    [CLSCompliant(false)]
    public interface ISearchExpressionVisitor<Result> : IParseTreeVisitor<Result>
    {
        /// <summary>
        /// Visit a parse tree produced by <see
        /// cref="SearchExpressionParser.expression"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitExpression([NotNull] SearchExpressionParser.ExpressionContext context);
        /// <summary>
        /// Visit a parse tree produced by <see
        /// cref="SearchExpressionParser.atom"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitAtom([NotNull] SearchExpressionParser.AtomContext context);
        /// <summary>
        /// Visit a parse tree produced by <see
        /// cref="SearchExpressionParser.variable"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitVariable([NotNull] SearchExpressionParser.VariableContext context);
        /// <summary>
        /// Visit a parse tree produced by <see
        /// cref="SearchExpressionParser.op"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitOp([NotNull] SearchExpressionParser.OpContext context);
        /// <summary>
        /// Visit a parse tree produced by <see
        /// cref="SearchExpressionParser.value"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitValue([NotNull] SearchExpressionParser.ValueContext context);
        /// <summary>
        /// Visit a parse tree produced by <see
        /// cref="SearchExpressionParser.compileUnit"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitCompileUnit([NotNull] SearchExpressionParser.CompileUnitContext context);
    }
}
