namespace Dratavo.IoT.ManagementServer.RuleEngine.Grammar
{
    // Generated from ManagementRule.g4 by ANTLR 4.6.4
    using System.Diagnostics.CodeAnalysis;
    using Antlr4.Runtime.Misc;
    using Antlr4.Runtime.Tree;

    /// <summary>
    /// This interface defines a complete generic visitor for a parse tree produced
    /// by <see cref="ManagementRuleParser"/>.
    /// </summary>
    /// <typeparam name="Result">The return type of the visit operation.</typeparam>
    [System.CodeDom.Compiler.GeneratedCode("ANTLR", "4.6.4")]
    [System.CLSCompliant(false)]
    public interface IManagementRuleVisitor<Result> : IParseTreeVisitor<Result>
    {
        /// <summary>
        /// Visit a parse tree produced by <see cref="ManagementRuleParser.ruleText"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitRuleText([NotNull] ManagementRuleParser.RuleTextContext context);

        /// <summary>
        /// Visit a parse tree produced by <see cref="ManagementRuleParser.selectionCondition"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitSelectionCondition([NotNull] ManagementRuleParser.SelectionConditionContext context);

        /// <summary>
        /// Visit a parse tree produced by <see cref="ManagementRuleParser.selections"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitSelections([NotNull] ManagementRuleParser.SelectionsContext context);

        /// <summary>
        /// Visit a parse tree produced by <see cref="ManagementRuleParser.selection"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitSelection([NotNull] ManagementRuleParser.SelectionContext context);

        /// <summary>
        /// Visit a parse tree produced by <see cref="ManagementRuleParser.selectionEntity"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitSelectionEntity([NotNull] ManagementRuleParser.SelectionEntityContext context);

        /// <summary>
        /// Visit a parse tree produced by <see cref="ManagementRuleParser.selectionExpression"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitSelectionExpression([NotNull] ManagementRuleParser.SelectionExpressionContext context);

        /// <summary>
        /// Visit a parse tree produced by <see cref="ManagementRuleParser.basicSelectionExpression"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitBasicSelectionExpression([NotNull] ManagementRuleParser.BasicSelectionExpressionContext context);

        /// <summary>
        /// Visit a parse tree produced by <see cref="ManagementRuleParser.selectionAction"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitSelectionAction([NotNull] ManagementRuleParser.SelectionActionContext context);

        /// <summary>
        /// Visit a parse tree produced by <see cref="ManagementRuleParser.selectionActionCall"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitSelectionActionCall([NotNull] ManagementRuleParser.SelectionActionCallContext context);

        /// <summary>
        /// Visit a parse tree produced by <see cref="ManagementRuleParser.selectionPropertySetter"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitSelectionPropertySetter([NotNull] ManagementRuleParser.SelectionPropertySetterContext context);

        /// <summary>
        /// Visit a parse tree produced by <see cref="ManagementRuleParser.action"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitAction([NotNull] ManagementRuleParser.ActionContext context);

        /// <summary>
        /// Visit a parse tree produced by <see cref="ManagementRuleParser.actionCall"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitActionCall([NotNull] ManagementRuleParser.ActionCallContext context);

        /// <summary>
        /// Visit a parse tree produced by <see cref="ManagementRuleParser.propertySetter"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitPropertySetter([NotNull] ManagementRuleParser.PropertySetterContext context);

        /// <summary>
        /// Visit a parse tree produced by <see cref="ManagementRuleParser.actioninput"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitActioninput([NotNull] ManagementRuleParser.ActioninputContext context);

        /// <summary>
        /// Visit a parse tree produced by <see cref="ManagementRuleParser.input"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitInput([NotNull] ManagementRuleParser.InputContext context);

        /// <summary>
        /// Visit a parse tree produced by <see cref="ManagementRuleParser.storedata"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitStoredata([NotNull] ManagementRuleParser.StoredataContext context);

        /// <summary>
        /// Visit a parse tree produced by <see cref="ManagementRuleParser.value"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitValue([NotNull] ManagementRuleParser.ValueContext context);

        /// <summary>
        /// Visit a parse tree produced by <see cref="ManagementRuleParser.condition"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitCondition([NotNull] ManagementRuleParser.ConditionContext context);

        /// <summary>
        /// Visit a parse tree produced by <see cref="ManagementRuleParser.event"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitEvent([NotNull] ManagementRuleParser.EventContext context);

        /// <summary>
        /// Visit a parse tree produced by <see cref="ManagementRuleParser.expression"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitExpression([NotNull] ManagementRuleParser.ExpressionContext context);

        /// <summary>
        /// Visit a parse tree produced by <see cref="ManagementRuleParser.basicExpression"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitBasicExpression([NotNull] ManagementRuleParser.BasicExpressionContext context);

        /// <summary>
        /// Visit a parse tree produced by <see cref="ManagementRuleParser.comparison"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitComparison([NotNull] ManagementRuleParser.ComparisonContext context);

        /// <summary>
        /// Visit a parse tree produced by <see cref="ManagementRuleParser.expressionProperty"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitExpressionProperty([NotNull] ManagementRuleParser.ExpressionPropertyContext context);

        /// <summary>
        /// Visit a parse tree produced by <see cref="ManagementRuleParser.property"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitProperty([NotNull] ManagementRuleParser.PropertyContext context);

        /// <summary>
        /// Visit a parse tree produced by <see cref="ManagementRuleParser.baseProperty"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitBaseProperty([NotNull] ManagementRuleParser.BasePropertyContext context);

        /// <summary>
        /// Visit a parse tree produced by <see cref="ManagementRuleParser.schedule"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitSchedule([NotNull] ManagementRuleParser.ScheduleContext context);

        /// <summary>
        /// Visit a parse tree produced by <see cref="ManagementRuleParser.simpleSchedule"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitSimpleSchedule([NotNull] ManagementRuleParser.SimpleScheduleContext context);

        /// <summary>
        /// Visit a parse tree produced by <see cref="ManagementRuleParser.startDate"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitStartDate([NotNull] ManagementRuleParser.StartDateContext context);

        /// <summary>
        /// Visit a parse tree produced by <see cref="ManagementRuleParser.multiDeviceEntity"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitMultiDeviceEntity([NotNull] ManagementRuleParser.MultiDeviceEntityContext context);

        /// <summary>
        /// Visit a parse tree produced by <see cref="ManagementRuleParser.entity"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitEntity([NotNull] ManagementRuleParser.EntityContext context);

        /// <summary>
        /// Visit a parse tree produced by <see cref="ManagementRuleParser.multiDevice"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitMultiDevice([NotNull] ManagementRuleParser.MultiDeviceContext context);

        /// <summary>
        /// Visit a parse tree produced by <see cref="ManagementRuleParser.device"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitDevice([NotNull] ManagementRuleParser.DeviceContext context);

        /// <summary>
        /// Visit a parse tree produced by <see cref="ManagementRuleParser.group"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitGroup([NotNull] ManagementRuleParser.GroupContext context);

        /// <summary>
        /// Visit a parse tree produced by <see cref="ManagementRuleParser.type"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitType([NotNull] ManagementRuleParser.TypeContext context);

        /// <summary>
        /// Visit a parse tree produced by <see cref="ManagementRuleParser.groupType"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitGroupType([NotNull] ManagementRuleParser.GroupTypeContext context);

        /// <summary>
        /// Visit a parse tree produced by <see cref="ManagementRuleParser.monthday"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitMonthday([NotNull] ManagementRuleParser.MonthdayContext context);

        /// <summary>
        /// Visit a parse tree produced by <see cref="ManagementRuleParser.cmonth"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitCmonth([NotNull] ManagementRuleParser.CmonthContext context);

        /// <summary>
        /// Visit a parse tree produced by <see cref="ManagementRuleParser.weekday"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitWeekday([NotNull] ManagementRuleParser.WeekdayContext context);

        /// <summary>
        /// Visit a parse tree produced by <see cref="ManagementRuleParser.monthstr"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitMonthstr([NotNull] ManagementRuleParser.MonthstrContext context);

        /// <summary>
        /// Visit a parse tree produced by <see cref="ManagementRuleParser.weekdaystr"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitWeekdaystr([NotNull] ManagementRuleParser.WeekdaystrContext context);

        /// <summary>
        /// Visit a parse tree produced by <see cref="ManagementRuleParser.compileUnit"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitCompileUnit([NotNull] ManagementRuleParser.CompileUnitContext context);
    }
} // namespace Dratavo.IoT.ManagementServer.RuleEngine.Grammar.
