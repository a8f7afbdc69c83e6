namespace Dratavo.IoT.ManagementServer.RuleEngine.Grammar
{
    // Generated from ManagementRule.g4 by ANTLR 4.6.4
    using System.Diagnostics.CodeAnalysis;
    using Antlr4.Runtime.Misc;
    using IParseTreeListener = Antlr4.Runtime.Tree.IParseTreeListener;

    /// <summary>
    /// This interface defines a complete listener for a parse tree produced by
    /// <see cref="ManagementRuleParser"/>.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("ANTLR", "4.6.4")]
    [System.CLSCompliant(false)]
    public interface IManagementRuleListener : IParseTreeListener
    {
        /// <summary>
        /// Enter a parse tree produced by <see cref="ManagementRuleParser.ruleText"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterRuleText([NotNull] ManagementRuleParser.RuleTextContext context);

        /// <summary>
        /// Exit a parse tree produced by <see cref="ManagementRuleParser.ruleText"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitRuleText([NotNull] ManagementRuleParser.RuleTextContext context);

        /// <summary>
        /// Enter a parse tree produced by <see cref="ManagementRuleParser.selectionCondition"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterSelectionCondition([NotNull] ManagementRuleParser.SelectionConditionContext context);

        /// <summary>
        /// Exit a parse tree produced by <see cref="ManagementRuleParser.selectionCondition"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitSelectionCondition([NotNull] ManagementRuleParser.SelectionConditionContext context);

        /// <summary>
        /// Enter a parse tree produced by <see cref="ManagementRuleParser.selections"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterSelections([NotNull] ManagementRuleParser.SelectionsContext context);

        /// <summary>
        /// Exit a parse tree produced by <see cref="ManagementRuleParser.selections"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitSelections([NotNull] ManagementRuleParser.SelectionsContext context);

        /// <summary>
        /// Enter a parse tree produced by <see cref="ManagementRuleParser.selection"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterSelection([NotNull] ManagementRuleParser.SelectionContext context);

        /// <summary>
        /// Exit a parse tree produced by <see cref="ManagementRuleParser.selection"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitSelection([NotNull] ManagementRuleParser.SelectionContext context);

        /// <summary>
        /// Enter a parse tree produced by <see cref="ManagementRuleParser.selectionEntity"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterSelectionEntity([NotNull] ManagementRuleParser.SelectionEntityContext context);

        /// <summary>
        /// Exit a parse tree produced by <see cref="ManagementRuleParser.selectionEntity"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitSelectionEntity([NotNull] ManagementRuleParser.SelectionEntityContext context);

        /// <summary>
        /// Enter a parse tree produced by <see cref="ManagementRuleParser.selectionExpression"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterSelectionExpression([NotNull] ManagementRuleParser.SelectionExpressionContext context);

        /// <summary>
        /// Exit a parse tree produced by <see cref="ManagementRuleParser.selectionExpression"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitSelectionExpression([NotNull] ManagementRuleParser.SelectionExpressionContext context);

        /// <summary>
        /// Enter a parse tree produced by <see cref="ManagementRuleParser.basicSelectionExpression"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterBasicSelectionExpression([NotNull] ManagementRuleParser.BasicSelectionExpressionContext context);

        /// <summary>
        /// Exit a parse tree produced by <see cref="ManagementRuleParser.basicSelectionExpression"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitBasicSelectionExpression([NotNull] ManagementRuleParser.BasicSelectionExpressionContext context);

        /// <summary>
        /// Enter a parse tree produced by <see cref="ManagementRuleParser.selectionAction"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterSelectionAction([NotNull] ManagementRuleParser.SelectionActionContext context);

        /// <summary>
        /// Exit a parse tree produced by <see cref="ManagementRuleParser.selectionAction"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitSelectionAction([NotNull] ManagementRuleParser.SelectionActionContext context);

        /// <summary>
        /// Enter a parse tree produced by <see cref="ManagementRuleParser.selectionActionCall"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterSelectionActionCall([NotNull] ManagementRuleParser.SelectionActionCallContext context);

        /// <summary>
        /// Exit a parse tree produced by <see cref="ManagementRuleParser.selectionActionCall"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitSelectionActionCall([NotNull] ManagementRuleParser.SelectionActionCallContext context);

        /// <summary>
        /// Enter a parse tree produced by <see cref="ManagementRuleParser.selectionPropertySetter"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterSelectionPropertySetter([NotNull] ManagementRuleParser.SelectionPropertySetterContext context);

        /// <summary>
        /// Exit a parse tree produced by <see cref="ManagementRuleParser.selectionPropertySetter"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitSelectionPropertySetter([NotNull] ManagementRuleParser.SelectionPropertySetterContext context);

        /// <summary>
        /// Enter a parse tree produced by <see cref="ManagementRuleParser.action"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterAction([NotNull] ManagementRuleParser.ActionContext context);

        /// <summary>
        /// Exit a parse tree produced by <see cref="ManagementRuleParser.action"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitAction([NotNull] ManagementRuleParser.ActionContext context);

        /// <summary>
        /// Enter a parse tree produced by <see cref="ManagementRuleParser.actionCall"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterActionCall([NotNull] ManagementRuleParser.ActionCallContext context);

        /// <summary>
        /// Exit a parse tree produced by <see cref="ManagementRuleParser.actionCall"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitActionCall([NotNull] ManagementRuleParser.ActionCallContext context);

        /// <summary>
        /// Enter a parse tree produced by <see cref="ManagementRuleParser.propertySetter"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterPropertySetter([NotNull] ManagementRuleParser.PropertySetterContext context);

        /// <summary>
        /// Exit a parse tree produced by <see cref="ManagementRuleParser.propertySetter"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitPropertySetter([NotNull] ManagementRuleParser.PropertySetterContext context);

        /// <summary>
        /// Enter a parse tree produced by <see cref="ManagementRuleParser.actioninput"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterActioninput([NotNull] ManagementRuleParser.ActioninputContext context);

        /// <summary>
        /// Exit a parse tree produced by <see cref="ManagementRuleParser.actioninput"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitActioninput([NotNull] ManagementRuleParser.ActioninputContext context);

        /// <summary>
        /// Enter a parse tree produced by <see cref="ManagementRuleParser.input"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterInput([NotNull] ManagementRuleParser.InputContext context);

        /// <summary>
        /// Exit a parse tree produced by <see cref="ManagementRuleParser.input"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitInput([NotNull] ManagementRuleParser.InputContext context);

        /// <summary>
        /// Enter a parse tree produced by <see cref="ManagementRuleParser.storedata"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterStoredata([NotNull] ManagementRuleParser.StoredataContext context);

        /// <summary>
        /// Exit a parse tree produced by <see cref="ManagementRuleParser.storedata"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitStoredata([NotNull] ManagementRuleParser.StoredataContext context);

        /// <summary>
        /// Enter a parse tree produced by <see cref="ManagementRuleParser.value"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterValue([NotNull] ManagementRuleParser.ValueContext context);

        /// <summary>
        /// Exit a parse tree produced by <see cref="ManagementRuleParser.value"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitValue([NotNull] ManagementRuleParser.ValueContext context);

        /// <summary>
        /// Enter a parse tree produced by <see cref="ManagementRuleParser.condition"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterCondition([NotNull] ManagementRuleParser.ConditionContext context);

        /// <summary>
        /// Exit a parse tree produced by <see cref="ManagementRuleParser.condition"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitCondition([NotNull] ManagementRuleParser.ConditionContext context);

        /// <summary>
        /// Enter a parse tree produced by <see cref="ManagementRuleParser.event"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterEvent([NotNull] ManagementRuleParser.EventContext context);

        /// <summary>
        /// Exit a parse tree produced by <see cref="ManagementRuleParser.event"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitEvent([NotNull] ManagementRuleParser.EventContext context);

        /// <summary>
        /// Enter a parse tree produced by <see cref="ManagementRuleParser.expression"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterExpression([NotNull] ManagementRuleParser.ExpressionContext context);

        /// <summary>
        /// Exit a parse tree produced by <see cref="ManagementRuleParser.expression"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitExpression([NotNull] ManagementRuleParser.ExpressionContext context);

        /// <summary>
        /// Enter a parse tree produced by <see cref="ManagementRuleParser.basicExpression"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterBasicExpression([NotNull] ManagementRuleParser.BasicExpressionContext context);

        /// <summary>
        /// Exit a parse tree produced by <see cref="ManagementRuleParser.basicExpression"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitBasicExpression([NotNull] ManagementRuleParser.BasicExpressionContext context);

        /// <summary>
        /// Enter a parse tree produced by <see cref="ManagementRuleParser.comparison"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterComparison([NotNull] ManagementRuleParser.ComparisonContext context);

        /// <summary>
        /// Exit a parse tree produced by <see cref="ManagementRuleParser.comparison"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitComparison([NotNull] ManagementRuleParser.ComparisonContext context);

        /// <summary>
        /// Enter a parse tree produced by <see cref="ManagementRuleParser.expressionProperty"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterExpressionProperty([NotNull] ManagementRuleParser.ExpressionPropertyContext context);

        /// <summary>
        /// Exit a parse tree produced by <see cref="ManagementRuleParser.expressionProperty"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitExpressionProperty([NotNull] ManagementRuleParser.ExpressionPropertyContext context);

        /// <summary>
        /// Enter a parse tree produced by <see cref="ManagementRuleParser.property"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterProperty([NotNull] ManagementRuleParser.PropertyContext context);

        /// <summary>
        /// Exit a parse tree produced by <see cref="ManagementRuleParser.property"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitProperty([NotNull] ManagementRuleParser.PropertyContext context);

        /// <summary>
        /// Enter a parse tree produced by <see cref="ManagementRuleParser.baseProperty"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterBaseProperty([NotNull] ManagementRuleParser.BasePropertyContext context);

        /// <summary>
        /// Exit a parse tree produced by <see cref="ManagementRuleParser.baseProperty"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitBaseProperty([NotNull] ManagementRuleParser.BasePropertyContext context);

        /// <summary>
        /// Enter a parse tree produced by <see cref="ManagementRuleParser.schedule"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterSchedule([NotNull] ManagementRuleParser.ScheduleContext context);

        /// <summary>
        /// Exit a parse tree produced by <see cref="ManagementRuleParser.schedule"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitSchedule([NotNull] ManagementRuleParser.ScheduleContext context);

        /// <summary>
        /// Enter a parse tree produced by <see cref="ManagementRuleParser.simpleSchedule"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterSimpleSchedule([NotNull] ManagementRuleParser.SimpleScheduleContext context);

        /// <summary>
        /// Exit a parse tree produced by <see cref="ManagementRuleParser.simpleSchedule"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitSimpleSchedule([NotNull] ManagementRuleParser.SimpleScheduleContext context);

        /// <summary>
        /// Enter a parse tree produced by <see cref="ManagementRuleParser.startDate"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterStartDate([NotNull] ManagementRuleParser.StartDateContext context);

        /// <summary>
        /// Exit a parse tree produced by <see cref="ManagementRuleParser.startDate"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitStartDate([NotNull] ManagementRuleParser.StartDateContext context);

        /// <summary>
        /// Enter a parse tree produced by <see cref="ManagementRuleParser.multiDeviceEntity"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterMultiDeviceEntity([NotNull] ManagementRuleParser.MultiDeviceEntityContext context);

        /// <summary>
        /// Exit a parse tree produced by <see cref="ManagementRuleParser.multiDeviceEntity"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitMultiDeviceEntity([NotNull] ManagementRuleParser.MultiDeviceEntityContext context);

        /// <summary>
        /// Enter a parse tree produced by <see cref="ManagementRuleParser.entity"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterEntity([NotNull] ManagementRuleParser.EntityContext context);

        /// <summary>
        /// Exit a parse tree produced by <see cref="ManagementRuleParser.entity"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitEntity([NotNull] ManagementRuleParser.EntityContext context);

        /// <summary>
        /// Enter a parse tree produced by <see cref="ManagementRuleParser.multiDevice"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterMultiDevice([NotNull] ManagementRuleParser.MultiDeviceContext context);

        /// <summary>
        /// Exit a parse tree produced by <see cref="ManagementRuleParser.multiDevice"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitMultiDevice([NotNull] ManagementRuleParser.MultiDeviceContext context);

        /// <summary>
        /// Enter a parse tree produced by <see cref="ManagementRuleParser.device"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterDevice([NotNull] ManagementRuleParser.DeviceContext context);

        /// <summary>
        /// Exit a parse tree produced by <see cref="ManagementRuleParser.device"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitDevice([NotNull] ManagementRuleParser.DeviceContext context);

        /// <summary>
        /// Enter a parse tree produced by <see cref="ManagementRuleParser.group"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterGroup([NotNull] ManagementRuleParser.GroupContext context);

        /// <summary>
        /// Exit a parse tree produced by <see cref="ManagementRuleParser.group"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitGroup([NotNull] ManagementRuleParser.GroupContext context);

        /// <summary>
        /// Enter a parse tree produced by <see cref="ManagementRuleParser.type"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterType([NotNull] ManagementRuleParser.TypeContext context);

        /// <summary>
        /// Exit a parse tree produced by <see cref="ManagementRuleParser.type"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitType([NotNull] ManagementRuleParser.TypeContext context);

        /// <summary>
        /// Enter a parse tree produced by <see cref="ManagementRuleParser.groupType"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterGroupType([NotNull] ManagementRuleParser.GroupTypeContext context);

        /// <summary>
        /// Exit a parse tree produced by <see cref="ManagementRuleParser.groupType"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitGroupType([NotNull] ManagementRuleParser.GroupTypeContext context);

        /// <summary>
        /// Enter a parse tree produced by <see cref="ManagementRuleParser.monthday"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterMonthday([NotNull] ManagementRuleParser.MonthdayContext context);

        /// <summary>
        /// Exit a parse tree produced by <see cref="ManagementRuleParser.monthday"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitMonthday([NotNull] ManagementRuleParser.MonthdayContext context);

        /// <summary>
        /// Enter a parse tree produced by <see cref="ManagementRuleParser.cmonth"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterCmonth([NotNull] ManagementRuleParser.CmonthContext context);

        /// <summary>
        /// Exit a parse tree produced by <see cref="ManagementRuleParser.cmonth"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitCmonth([NotNull] ManagementRuleParser.CmonthContext context);

        /// <summary>
        /// Enter a parse tree produced by <see cref="ManagementRuleParser.weekday"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterWeekday([NotNull] ManagementRuleParser.WeekdayContext context);

        /// <summary>
        /// Exit a parse tree produced by <see cref="ManagementRuleParser.weekday"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitWeekday([NotNull] ManagementRuleParser.WeekdayContext context);

        /// <summary>
        /// Enter a parse tree produced by <see cref="ManagementRuleParser.monthstr"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterMonthstr([NotNull] ManagementRuleParser.MonthstrContext context);

        /// <summary>
        /// Exit a parse tree produced by <see cref="ManagementRuleParser.monthstr"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitMonthstr([NotNull] ManagementRuleParser.MonthstrContext context);

        /// <summary>
        /// Enter a parse tree produced by <see cref="ManagementRuleParser.weekdaystr"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterWeekdaystr([NotNull] ManagementRuleParser.WeekdaystrContext context);

        /// <summary>
        /// Exit a parse tree produced by <see cref="ManagementRuleParser.weekdaystr"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitWeekdaystr([NotNull] ManagementRuleParser.WeekdaystrContext context);

        /// <summary>
        /// Enter a parse tree produced by <see cref="ManagementRuleParser.compileUnit"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterCompileUnit([NotNull] ManagementRuleParser.CompileUnitContext context);

        /// <summary>
        /// Exit a parse tree produced by <see cref="ManagementRuleParser.compileUnit"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitCompileUnit([NotNull] ManagementRuleParser.CompileUnitContext context);
    }
} // namespace Dratavo.IoT.ManagementServer.RuleEngine.Grammar.
