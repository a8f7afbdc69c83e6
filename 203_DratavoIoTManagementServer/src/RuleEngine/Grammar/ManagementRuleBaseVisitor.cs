using Antlr4.Runtime.Misc;
using Antlr4.Runtime.Tree;
using System.CodeDom.Compiler;

namespace Dratavo.IoT.ManagementServer.RuleEngine.Grammar
{

	/// <summary>
	/// This class provides an empty implementation of <see cref="IManagementRuleVisitor{Result}"/>,
	/// which can be extended to create a visitor which only needs to handle a subset
	/// of the available methods.
	/// </summary>
	/// <typeparam name="Result">The return type of the visit operation.</typeparam>
	[System.CodeDom.Compiler.GeneratedCode("ANTLR", "4.6.4")]
	[System.CLSCompliant(false)]
	public class ManagementRuleBaseVisitor<Result> : AbstractParseTreeVisitor<Result>, IManagementRuleVisitor<Result> {
		/// <summary>
		/// Visit a parse tree produced by <see cref="ManagementRuleParser.ruleText"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitRuleText([NotNull] ManagementRuleParser.RuleTextContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="ManagementRuleParser.selectionCondition"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitSelectionCondition([NotNull] ManagementRuleParser.SelectionConditionContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="ManagementRuleParser.selections"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitSelections([NotNull] ManagementRuleParser.SelectionsContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="ManagementRuleParser.selection"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitSelection([NotNull] ManagementRuleParser.SelectionContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="ManagementRuleParser.selectionEntity"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitSelectionEntity([NotNull] ManagementRuleParser.SelectionEntityContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="ManagementRuleParser.selectionExpression"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitSelectionExpression([NotNull] ManagementRuleParser.SelectionExpressionContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="ManagementRuleParser.basicSelectionExpression"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitBasicSelectionExpression([NotNull] ManagementRuleParser.BasicSelectionExpressionContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="ManagementRuleParser.selectionAction"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitSelectionAction([NotNull] ManagementRuleParser.SelectionActionContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="ManagementRuleParser.selectionActionCall"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitSelectionActionCall([NotNull] ManagementRuleParser.SelectionActionCallContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="ManagementRuleParser.selectionPropertySetter"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitSelectionPropertySetter([NotNull] ManagementRuleParser.SelectionPropertySetterContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="ManagementRuleParser.action"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitAction([NotNull] ManagementRuleParser.ActionContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="ManagementRuleParser.actionCall"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitActionCall([NotNull] ManagementRuleParser.ActionCallContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="ManagementRuleParser.propertySetter"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitPropertySetter([NotNull] ManagementRuleParser.PropertySetterContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="ManagementRuleParser.actioninput"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitActioninput([NotNull] ManagementRuleParser.ActioninputContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="ManagementRuleParser.input"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitInput([NotNull] ManagementRuleParser.InputContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="ManagementRuleParser.storedata"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitStoredata([NotNull] ManagementRuleParser.StoredataContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="ManagementRuleParser.value"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitValue([NotNull] ManagementRuleParser.ValueContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="ManagementRuleParser.condition"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitCondition([NotNull] ManagementRuleParser.ConditionContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="ManagementRuleParser.event"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitEvent([NotNull] ManagementRuleParser.EventContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="ManagementRuleParser.expression"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitExpression([NotNull] ManagementRuleParser.ExpressionContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="ManagementRuleParser.basicExpression"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitBasicExpression([NotNull] ManagementRuleParser.BasicExpressionContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="ManagementRuleParser.comparison"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitComparison([NotNull] ManagementRuleParser.ComparisonContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="ManagementRuleParser.expressionProperty"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitExpressionProperty([NotNull] ManagementRuleParser.ExpressionPropertyContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="ManagementRuleParser.property"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitProperty([NotNull] ManagementRuleParser.PropertyContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="ManagementRuleParser.baseProperty"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitBaseProperty([NotNull] ManagementRuleParser.BasePropertyContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="ManagementRuleParser.schedule"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitSchedule([NotNull] ManagementRuleParser.ScheduleContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="ManagementRuleParser.simpleSchedule"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitSimpleSchedule([NotNull] ManagementRuleParser.SimpleScheduleContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="ManagementRuleParser.startDate"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitStartDate([NotNull] ManagementRuleParser.StartDateContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="ManagementRuleParser.multiDeviceEntity"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitMultiDeviceEntity([NotNull] ManagementRuleParser.MultiDeviceEntityContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="ManagementRuleParser.entity"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitEntity([NotNull] ManagementRuleParser.EntityContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="ManagementRuleParser.multiDevice"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitMultiDevice([NotNull] ManagementRuleParser.MultiDeviceContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="ManagementRuleParser.device"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitDevice([NotNull] ManagementRuleParser.DeviceContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="ManagementRuleParser.group"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitGroup([NotNull] ManagementRuleParser.GroupContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="ManagementRuleParser.type"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitType([NotNull] ManagementRuleParser.TypeContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="ManagementRuleParser.groupType"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitGroupType([NotNull] ManagementRuleParser.GroupTypeContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="ManagementRuleParser.monthday"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitMonthday([NotNull] ManagementRuleParser.MonthdayContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="ManagementRuleParser.cmonth"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitCmonth([NotNull] ManagementRuleParser.CmonthContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="ManagementRuleParser.weekday"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitWeekday([NotNull] ManagementRuleParser.WeekdayContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="ManagementRuleParser.monthstr"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitMonthstr([NotNull] ManagementRuleParser.MonthstrContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="ManagementRuleParser.weekdaystr"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitWeekdaystr([NotNull] ManagementRuleParser.WeekdaystrContext context) { return VisitChildren(context); }
		/// <summary>
		/// Visit a parse tree produced by <see cref="ManagementRuleParser.compileUnit"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitCompileUnit([NotNull] ManagementRuleParser.CompileUnitContext context) { return VisitChildren(context); }
	}
} // namespace Dratavo.IoT.ManagementServer.RuleEngine.Grammar
