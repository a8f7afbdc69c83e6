/*
 * Parses rule text with the ANTLR-generated lexer and parser, then walks the parse tree by hand to
 * build a management rule context for the rule engine. Every device, group, type, property, value,
 * event and action the rule names is checked against the injected validation helper along the way.
 * VisitRule picks one of two forms. A selection rule declares named selections first, then has an
 * optional expression and actions that refer to those selection ids; a plain rule has a condition
 * and entity actions. Entities are reduced to device type ids, which drive property type lookup
 * and string-to-typed-value conversion. Validation problems found here are reported by throwing
 * ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Antlr4.Runtime;
using Dratavo.IoT.ManagementServer.RuleEngine.Grammar;
using Dratavo.IoT.ManagementServer.Rules.Context;
using Dratavo.IoT.ManagementServer.Rules.Context.Actions;
using Dratavo.IoT.ManagementServer.Rules.Context.Actions.OnEntities;
using Dratavo.IoT.ManagementServer.Rules.Context.Actions.OnSelections;
using Dratavo.IoT.ManagementServer.Rules.Context.Entities;
using Dratavo.IoT.ManagementServer.Rules.Context.Expressions;
using Dratavo.IoT.ManagementServer.Rules.Context.Selections;
using Dratavo.IoT.RuleEngine.ExpressionEvaluator.Comparators;
using Dratavo.IoT.RuleEngine.RuleContext;
using Dratavo.IoT.RuleEngine.RuleContext.Events;
using Dratavo.IoT.RuleEngine.RuleContext.Expressions.Binary;
using Dratavo.IoT.RuleEngine.RuleContext.Expressions.Unary;
using Dratavo.IoT.RuleEngine.RuleContext.Schedules.Dates;
using Dratavo.IoT.RuleEngine.RuleContext.Schedules;
using Dratavo.IoT.RuleEngine.RuleContext.Schedules.Simple;
using IExpressionContext = Dratavo.IoT.RuleEngine.RuleContext.Expressions.IExpressionContext;
using ActionContext = Dratavo.IoT.ManagementServer.RuleEngine.Grammar.ManagementRuleParser.ActionContext;
using ActionCallContext = Dratavo.IoT.ManagementServer.RuleEngine.Grammar.ManagementRuleParser.ActionCallContext;
using BasicExpressionContext = Dratavo.IoT.ManagementServer.RuleEngine.Grammar.ManagementRuleParser.BasicExpressionContext;
using BasicSelectionExpressionContext = Dratavo.IoT.ManagementServer.RuleEngine.Grammar.ManagementRuleParser.BasicSelectionExpressionContext;
using ConditionContext = Dratavo.IoT.ManagementServer.RuleEngine.Grammar.ManagementRuleParser.ConditionContext;
using DeviceContext = Dratavo.IoT.ManagementServer.RuleEngine.Grammar.ManagementRuleParser.DeviceContext;
using EntityContext = Dratavo.IoT.ManagementServer.RuleEngine.Grammar.ManagementRuleParser.EntityContext;
using EventContext = Dratavo.IoT.ManagementServer.RuleEngine.Grammar.ManagementRuleParser.EventContext;
using ExpressionContext = Dratavo.IoT.ManagementServer.RuleEngine.Grammar.ManagementRuleParser.ExpressionContext;
using ExpressionPropertyContext = Dratavo.IoT.ManagementServer.RuleEngine.Grammar.ManagementRuleParser.ExpressionPropertyContext;
using GroupContext = Dratavo.IoT.ManagementServer.RuleEngine.Grammar.ManagementRuleParser.GroupContext;
using GroupTypeContext = Dratavo.IoT.ManagementServer.RuleEngine.Grammar.ManagementRuleParser.GroupTypeContext;
using InputContext = Dratavo.IoT.ManagementServer.RuleEngine.Grammar.ManagementRuleParser.InputContext;
using MultiDeviceContext = Dratavo.IoT.ManagementServer.RuleEngine.Grammar.ManagementRuleParser.MultiDeviceContext;
using MultiDeviceEntityContext = Dratavo.IoT.ManagementServer.RuleEngine.Grammar.ManagementRuleParser.MultiDeviceEntityContext;
using PropertyContext = Dratavo.IoT.ManagementServer.RuleEngine.Grammar.ManagementRuleParser.PropertyContext;
using PropertySetterContext = Dratavo.IoT.ManagementServer.RuleEngine.Grammar.ManagementRuleParser.PropertySetterContext;
using SelectionActionCallContext = Dratavo.IoT.ManagementServer.RuleEngine.Grammar.ManagementRuleParser.SelectionActionCallContext;
using SelectionActionContext = Dratavo.IoT.ManagementServer.RuleEngine.Grammar.ManagementRuleParser.SelectionActionContext;
using SelectionContext = Dratavo.IoT.ManagementServer.RuleEngine.Grammar.ManagementRuleParser.SelectionContext;
using SelectionEntityContext = Dratavo.IoT.ManagementServer.RuleEngine.Grammar.ManagementRuleParser.SelectionEntityContext;
using SelectionExpressionContext = Dratavo.IoT.ManagementServer.RuleEngine.Grammar.ManagementRuleParser.SelectionExpressionContext;
using SelectionPropertySetterContext = Dratavo.IoT.ManagementServer.RuleEngine.Grammar.ManagementRuleParser.SelectionPropertySetterContext;
using ScheduleContext = Dratavo.IoT.ManagementServer.RuleEngine.Grammar.ManagementRuleParser.ScheduleContext;
using SimpleScheduleContext = Dratavo.IoT.ManagementServer.RuleEngine.Grammar.ManagementRuleParser.SimpleScheduleContext;
using StartDateContext = Dratavo.IoT.ManagementServer.RuleEngine.Grammar.ManagementRuleParser.StartDateContext;
using TypeContext = Dratavo.IoT.ManagementServer.RuleEngine.Grammar.ManagementRuleParser.TypeContext;
using ValueContext = Dratavo.IoT.ManagementServer.RuleEngine.Grammar.ManagementRuleParser.ValueContext;

namespace Dratavo.IoT.ManagementServer.Rules.Grammar
{
    /// <summary>
    /// Holds one parsed rule tree and turns it into rule context objects; the tree is built once in
    /// the constructor and read again on each VisitRule call.
    /// </summary>
    public class RuleContextCreationVisitor
    {
        /// <summary>
        /// Root of the parse tree produced by the grammar's ruleText start rule; every Visit method
        /// reads sub-nodes reached from here.
        /// </summary>
        private readonly ManagementRuleParser.RuleTextContext ruleContext;
        /// <summary>
        /// Source of every lookup and check: device, group and type existence, device-to-type
        /// mapping, property types, events, actions and value conversion.
        /// </summary>
        private readonly IRuleValidationHelper ruleValidator;

        /// <summary>
        /// Parsing runs eagerly here, so a syntax problem surfaces through the custom listeners
        /// during construction, before any validation. The default listeners are removed first, so
        /// only the custom listeners receive lexer and parser errors.
        /// </summary>
        public RuleContextCreationVisitor(IRuleValidationHelper ruleValidationHelper, string ruleText)
        {
            var lexer = new ManagementRuleLexer(new AntlrInputStream(ruleText));
            lexer.RemoveErrorListeners();
            lexer.AddErrorListener(new LexerErrorListener());

            var parser = new ManagementRuleParser(new CommonTokenStream(lexer));
            parser.RemoveErrorListeners();
            parser.AddErrorListener(new ParserErrorListener());

            // Only the resulting tree is kept; the lexer, token stream and parser are not stored.
            ruleContext = parser.ruleText();
            ruleValidator = ruleValidationHelper;
        }

        /// <summary>
        /// Each call rebuilds the contexts from the stored tree and repeats every validation call
        /// on the helper, so results reflect the helper's state at call time.
        /// </summary>
        public IManagementRuleContext VisitRule()
        {
            // The presence of a selectionCondition node decides the rule form; without it the rule
            // is read as a plain condition plus actions.
            if (ruleContext.selectionCondition() != null)
            {
                var selections = new List<ISelectionContext>();
                foreach (var selection in ruleContext
                                         .selectionCondition()
                                         .selections()
                                         .selection())
                {
                    var selectionContext = VisitSelection(selection);
                    // Selection ids must be unique within a rule; with two selections both named
                    // s, the second one throws here. Later lookups by id depend on this.
                    if (selections.Any(x => x.Selection.Equals(selectionContext.Selection)))
                    {
                        throw new ArgumentException($"A selection with the id '{selectionContext.Selection}' is already used in this rule.");
                    }

                    selections.Add(selectionContext);
                }

                // In the selection form the expression is optional, and the condition carries
                // neither a schedule nor an event.
                IConditionContext? conditionContext = null;
                if (ruleContext.selectionCondition().expression() != null)
                {
                    conditionContext = new Dratavo.IoT.RuleEngine.RuleContext.ConditionContext(VisitExpression(ruleContext.selectionCondition().expression()), null, null);
                }

                // Actions are built only after all selections are collected, so an action may name
                // any selection declared in the rule.
                var actionContexts = VisitSelectionAction(ruleContext.selectionAction(), selections);
                // The flag is true only when the first token's text is exactly IFT, compared with
                // ordinal case-sensitive string equality; any other leading token gives false.
                var isIf = ruleContext.Start.Text == "IFT";

                return new ManagementRuleContext(selections, conditionContext, actionContexts, isIf);
            }
            else
            {
                var isIf = ruleContext.Start.Text == "IFT";
                var conditionContext = VisitCondition(ruleContext.condition());
                var actionContexts = VisitAction(ruleContext.action());
                return new ManagementRuleContext(null, conditionContext, actionContexts, isIf);
            }
        }

        /// <summary>
        /// Each of the three parts is optional in this code; an absent part stays null in the
        /// resulting condition, and any combination the grammar allows is passed through unchanged.
        /// </summary>
        private IConditionContext VisitCondition(ConditionContext context)
        {
            IExpressionContext? expressionContext = null;
            IScheduleContext? scheduleContext = null;
            IEventContext? eventContext = null;

            if(context.expression() != null)
            {
                expressionContext = VisitExpression(context.expression());
            }

            if(context.schedule() != null)
            {
                scheduleContext = VisitSchedule(context.schedule());
            }

            if(context.@event() != null)
            {
                eventContext = VisitEvent(context.@event());
            }

            return new Dratavo.IoT.RuleEngine.RuleContext.ConditionContext(expressionContext, scheduleContext, eventContext);
        }

        /// <summary>
        /// Builds an event condition on a single entity. The event name is checked against only the
        /// first id that GetDeviceTypeIds returns for that entity.
        /// </summary>
        private IEventContext VisitEvent(EventContext context)
        {
            var eventName = context.ID().GetText();
            var entityContext = VisitEntity(context.entity());
            var deviceTypeId = GetDeviceTypeIds(entityContext)[0];

            ValidateEvent(deviceTypeId, eventName);

            return new Dratavo.IoT.ManagementServer.Rules.Context.Events.EntityEventContext(eventName, entityContext);
        }

        /// <summary>
        /// A selection is either a filter expression over the entity's properties or an event on
        /// it. In both cases, property and event checks use the first device type id of the entity.
        /// </summary>
        private ISelectionContext VisitSelection(SelectionContext context)
        {
            var selectionEntityContext = VisitSelectionEntity(context.selectionEntity());
            var deviceTypeId = GetDeviceTypeIds(selectionEntityContext)[0];

            // The selected token supplies the selection id that later actions refer to.
            var selection = context.selected.Text;

            if (context.selectionExpression() != null)
            {
                var selectionExpressionContext = VisitSelectionExpression(context.selectionExpression(), deviceTypeId);
                return new Dratavo.IoT.ManagementServer.Rules.Context.Selections.SelectionContext(selection, selectionEntityContext, null, selectionExpressionContext);
            }
            else
            {
                // Event-based selection: the event is validated for the selection's device type
                // before an event context is stored.
                var eventName = context.eventId.Text;
                ValidateEvent(deviceTypeId, eventName);
                var eventContext = new Dratavo.IoT.RuleEngine.RuleContext.Events.EventContext(eventName);
                return new Dratavo.IoT.ManagementServer.Rules.Context.Selections.SelectionContext(selection, selectionEntityContext, eventContext, null);
            }
            
        }

        /// <summary>
        /// Check order matters. The labelled and, or and not forms are tested first, then a basic
        /// comparison. Then a node with exactly one child expression is treated as a parenthesised
        /// group and unwrapped by recursion. Any other shape throws.
        /// </summary>
        private IExpressionContext VisitSelectionExpression(SelectionExpressionContext context, int deviceTypeId)
        {
            if (context.and != null)
            {
                return VisitSelectionAndExpression(context, deviceTypeId);
            }
            if (context.or != null)
            {
                return VisitSelectionOrExpression(context, deviceTypeId);
            }
            if (context.not != null)
            {
                return VisitSelectionNotExpression(context, deviceTypeId);
            }
            if (context.basicSelectionExpression() != null)
            {
                return VisitSelectionBasicExpression(context.basicSelectionExpression(), deviceTypeId);
            }
            if (context.selectionExpression() != null && context.selectionExpression().Length == 1)
            {
                return VisitSelectionExpression(context.selectionExpression()[0], deviceTypeId);
            }

            throw new ArgumentException();
        }

        /// <summary>
        /// Binary forms expect exactly two child expressions: index 0 becomes the left operand and
        /// index 1 the right.
        /// </summary>
        private IExpressionContext VisitSelectionAndExpression(SelectionExpressionContext context, int deviceTypeId)
        {
            var leftExpression = VisitSelectionExpression(context.selectionExpression()[0], deviceTypeId);
            var rightExpression = VisitSelectionExpression(context.selectionExpression()[1], deviceTypeId);
            return new AndExpressionContext(leftExpression, rightExpression);
        }

        private IExpressionContext VisitSelectionOrExpression(SelectionExpressionContext context, int deviceTypeId)
        {
            var leftExpression = VisitSelectionExpression(context.selectionExpression()[0], deviceTypeId);
            var rightExpression = VisitSelectionExpression(context.selectionExpression()[1], deviceTypeId);
            return new OrExpressionContext(leftExpression, rightExpression);
        }

        /// <summary>
        /// The negated operand is the single child expression at index 0.
        /// </summary>
        private IExpressionContext VisitSelectionNotExpression(SelectionExpressionContext context, int deviceTypeId)
        {
            var expression = VisitSelectionExpression(context.selectionExpression()[0], deviceTypeId);
            return new NotExpressionContext(expression);
        }

        /// <summary>
        /// The property is resolved against the selection's device type, not against an entity
        /// named in the comparison. The value string is converted to the property's CLR type. A
        /// closed generic BasicSelectionContext&lt;T&gt; is then created by reflection, so the
        /// comparison works on T. For example, if the helper reports int for the property and
        /// converts "25", the result is BasicSelectionContext&lt;int&gt; holding 25.
        /// </summary>
        private IExpressionContext VisitSelectionBasicExpression(BasicSelectionExpressionContext context, int deviceTypeId)
        {
            var comparator = Comparators.GetComparator(context.comparison());
            var property = VisitProperty(context.property());
            var plainValue = VisitValue(context.comparison().value());

            var propertyType = GetPropertyType(deviceTypeId, property);
            var typedValue = GetTypedValue(propertyType, plainValue, property, deviceTypeId);

            // Activator matches the constructor by the argument order comparator, typed value,
            // property; if no constructor fits, it throws MissingMethodException.
            var basicPropertyContextType = typeof(BasicSelectionContext<>).MakeGenericType(propertyType);
            var basicPropertyContext =
                Activator.CreateInstance(basicPropertyContextType, comparator, typedValue, property) as IExpressionContext;

            // The as-cast gives null only if the created type does not implement
            // IExpressionContext; the null-forgiving operator hides that case.
            return basicPropertyContext!;
        }

        /// <summary>
        /// Selections can target a device type or a group type only; single devices are not an
        /// option here, and any other node shape throws.
        /// </summary>
        private ISelectionEntityContext VisitSelectionEntity(SelectionEntityContext context)
        {
            if (context.type() != null)
            {
                return VisitType(context.type());
            }
            
            if (context.groupType() != null)
            {
                return VisitGroupType(context.groupType());
            }

            throw new ArgumentException();
        }

        /// <summary>
        /// Flattens a tree of actions into one list. Leaf nodes are entity actions or actions on
        /// selections. A composed node recurses into its two children, left first, so the list
        /// keeps the textual order of the actions.
        /// </summary>
        private IEnumerable<IBaseActionContext> VisitSelectionAction(SelectionActionContext context, IList<ISelectionContext> selectionContexts)
        {
            var actionContexts = new List<IBaseActionContext>();

            if (context.actionCall() != null)
            {
                actionContexts.Add(VisitActionCall(context.actionCall()));
            }
            else if (context.propertySetter() != null)
            {
                actionContexts.Add(VisitPropertySetter(context.propertySetter()));
            }
            else if (context.selectionActionCall() != null)
            {
                actionContexts.Add(VisitSelectionActionCall(context.selectionActionCall(), selectionContexts));
            }
            else if (context.selectionPropertySetter() != null)
            {
                actionContexts.Add(VisitSelectionPropertySetter(context.selectionPropertySetter(), selectionContexts));
            }
            else
            {
                actionContexts.AddRange(VisitSelectionAction(context.selectionAction()[0], selectionContexts));
                actionContexts.AddRange(VisitSelectionAction(context.selectionAction()[1], selectionContexts));
            }

            return actionContexts;
        }

        /// <summary>
        /// The entity behind the selection id is looked up so the property and value can be checked
        /// against every device type of that entity. The stored assignment keeps the raw string
        /// value, not the converted one.
        /// </summary>
        private ISelectionPropertySetterContext VisitSelectionPropertySetter(
            SelectionPropertySetterContext context,
            IList<ISelectionContext> selectionContexts)
        {
            var selection = context.selected.Text;
            var plainValue = VisitValue(context.value());
            var property = VisitProperty(context.property());
            var assignmentContext = new AssignmentContext(property, plainValue);

            // Throws if the id was not declared as a selection in this rule.
            var entityContext = GetSelectionEntityContext(selectionContexts, selection);

            var deviceTypeIds = GetDeviceTypeIds(entityContext);
            ValidatePropertySetter(deviceTypeIds, property, plainValue);

            return new Dratavo.IoT.ManagementServer.Rules.Context.Actions.OnSelections.SelectionPropertySetterContext(selection, assignmentContext);
        }

        /// <summary>
        /// Same as the entity action call below, except that the target comes from a selection id
        /// and the validation uses that selection's entity.
        /// </summary>
        private ISelectionActionCallContext VisitSelectionActionCall(
            SelectionActionCallContext context,
            IList<ISelectionContext> selectionContexts)
        {
            var selection = context.selected.Text;
            // Presence of the storedata token alone sets the refresh flag.
            var refreshData = context.storedata() != null ? true : false;
            var actionId = context.actionId.Text;

            var assignmentContexts = new List<IAssignmentContext>();
            // Inputs are optional; with none, an empty list is validated and stored.
            if (context.actioninput() != null)
            {
                assignmentContexts.AddRange(context
                                            .actioninput()
                                            .input()
                                            .Select(VisitInputContext)
                                            .ToList());
            }

            var entityContext = GetSelectionEntityContext(selectionContexts, selection);
            var deviceTypeIds = GetDeviceTypeIds(entityContext);
            ValidateAction(deviceTypeIds, actionId, assignmentContexts);

            return new Dratavo.IoT.ManagementServer.Rules.Context.Actions.OnSelections.SelectionActionCallContext(selection, actionId, assignmentContexts, refreshData);
        }

        /// <summary>
        /// Mirrors VisitSelectionAction for plain rules: only entity actions, with a composed node
        /// recursing into its two children left to right.
        /// </summary>
        private IEnumerable<IEntityActionContext> VisitAction(ActionContext context)
        {
            var actionContexts = new List<IEntityActionContext>();
            if (context.actionCall() != null)
            {
                actionContexts.Add(VisitActionCall(context.actionCall()));
            }
            else if (context.propertySetter() != null)
            {
                actionContexts.Add(VisitPropertySetter(context.propertySetter()));
            }
            else
            {
                actionContexts.AddRange(VisitAction(context.action()[0]));
                actionContexts.AddRange(VisitAction(context.action()[1]));
            }

            return actionContexts;
        }

        /// <summary>
        /// The target may list several devices. The property and value are validated for each
        /// distinct device type among them, and one failure rejects the whole setter.
        /// </summary>
        private IEntityPropertySetterContext VisitPropertySetter(PropertySetterContext context)
        {
            var entityContext = VisitEntity(context.multiDeviceEntity());
            var plainValue = VisitValue(context.value());
            var property = VisitProperty(context.property());
            var assignmentContext = new AssignmentContext(property, plainValue);

            var deviceTypeIds = GetDeviceTypeIds(entityContext);
            ValidatePropertySetter(deviceTypeIds, property, plainValue);

            return new EntityPropertySetterContext(entityContext, assignmentContext);
        }

        /// <summary>
        /// Builds an action call on an entity with optional named inputs. The action and its inputs
        /// must be valid for every device type of the target, not only the first.
        /// </summary>
        private IEntityActionCallContext VisitActionCall(ActionCallContext context)
        {
            var entityContext = VisitEntity(context.multiDeviceEntity());
            var refreshData = context.storedata() != null ? true : false;
            var actionId = context.ID().GetText();
            var assignmentContexts = new List<IAssignmentContext>();
            if (context.actioninput() != null)
            {
                assignmentContexts.AddRange(context
                                            .actioninput()
                                            .input()
                                            .Select(VisitInputContext)
                                            .ToList());
            }

            var deviceTypeIds = GetDeviceTypeIds(entityContext);
            ValidateAction(deviceTypeIds, actionId, assignmentContexts);

            return new EntityActionCallContext(entityContext, actionId, assignmentContexts, refreshData);
        }

        /// <summary>
        /// An input name is either a bare identifier or a single-quoted string. Trim('\'') strips
        /// every leading and trailing quote, so 'max temp' becomes max temp.
        /// </summary>
        private IAssignmentContext VisitInputContext(InputContext context)
        {
            var actionInputId = context.ID() != null ? context.ID().GetText() : context.SQUOTESTRING().GetText().Trim('\'');
            var plainValue = VisitValue(context.value());
            return new AssignmentContext(actionInputId, plainValue);
        }

        /// <summary>
        /// The start date is optional and stays null when absent; the simple schedule part is
        /// always visited.
        /// </summary>
        private IScheduleContext VisitSchedule(ScheduleContext context)
        {
            IStartDateTimeContext? startDateContext = null;

            if (context.startDate() != null)
            {
                startDateContext = VisitStartDateTime(context.startDate());
            }

            return new Dratavo.IoT.RuleEngine.RuleContext.Schedules.ScheduleContext(VisitSimpleSchedule(context.simpleSchedule()), startDateContext);
        }

        /// <summary>
        /// Each component is parsed with Int32.Parse, which throws FormatException or
        /// OverflowException on bad token text. No calendar range check is done here, so a month of
        /// 13 is passed on as given.
        /// </summary>
        private IStartDateTimeContext VisitStartDateTime(StartDateContext context)
        {
            var year = Int32.Parse(context.year.Text);
            var month = Int32.Parse(context.month.Text);
            var day = Int32.Parse(context.dayOfMonth.Text);
            var hour = Int32.Parse(context.hour.Text);
            var minute = Int32.Parse(context.minute.Text);
            return new StartDateTimeContext(year, month, day, hour, minute);
        }

        /// <summary>
        /// The INT token gives the interval and the minutely or hourly token gives the unit; for
        /// example, interval 5 with minutely yields MinutelyScheduleContext(5). A node with neither
        /// unit throws ArgumentNullException rather than ArgumentException.
        /// </summary>
        private ISimpleScheduleContext VisitSimpleSchedule(SimpleScheduleContext context)
        {
            var interval = int.Parse(context.INT().GetText());

            if(context.minutely != null)
            {
                return new MinutelyScheduleContext(interval);
            }
            if(context.hourly != null)
            {
                return new HourlyScheduleContext(interval);
            }

            throw new ArgumentNullException();
        }

        /// <summary>
        /// Same dispatch order as VisitSelectionExpression. The difference is that each basic
        /// comparison names its own entity instead of using a selection's device type.
        /// </summary>
        private IExpressionContext VisitExpression(ExpressionContext context)
        {
            if (context.and != null)
            {
                return VisitAndExpression(context);
            }
            if (context.or != null)
            {
                return VisitOrExpression(context);
            }
            if (context.not != null)
            {
                return VisitNotExpression(context);
            }
            if (context.basicExpression() != null)
            {
                return VisitBasicExpression(context.basicExpression());
            }
            if (context.expression() != null && context.expression().Length == 1)
            {
                return VisitExpression(context.expression()[0]);
            }

            throw new ArgumentException();
        }

        private IExpressionContext VisitAndExpression(ExpressionContext context)
        {
            var leftExpression = VisitExpression(context.expression()[0]);
            var rightExpression = VisitExpression(context.expression()[1]);
            return new AndExpressionContext(leftExpression, rightExpression);
        }

        private IExpressionContext VisitOrExpression(ExpressionContext context)
        {
            var leftExpression = VisitExpression(context.expression()[0]);
            var rightExpression = VisitExpression(context.expression()[1]);
            return new OrExpressionContext(leftExpression, rightExpression);
        }

        private IExpressionContext VisitNotExpression(ExpressionContext context)
        {
            var expression = VisitExpression(context.expression()[0]);
            return new NotExpressionContext(expression);
        }

        /// <summary>
        /// The property's type is looked up for the first device type id of the entity named in the
        /// comparison, and the value is converted to that type. A single device yields
        /// BasicPropertyContext&lt;T&gt;. A type or group type yields
        /// BasicListPropertyContext&lt;T&gt;, whose boolean is true when the all token is present.
        /// </summary>
        private IExpressionContext VisitBasicExpression(BasicExpressionContext context)
        {
            var comparator = Comparators.GetComparator(context.comparison());
            var property = VisitProperty(context.expressionProperty().property());
            var plainValue = VisitValue(context.comparison().value());

            var propertyEntityContext = VisitExpressionProperty(context.expressionProperty());
            var deviceTypeId = GetDeviceTypeIds(propertyEntityContext)[0];

            var propertyType = GetPropertyType(deviceTypeId, property);
            var typedValue = GetTypedValue(propertyType, plainValue, property, deviceTypeId);

            // VisitExpressionProperty returns a device context only for the single-device form;
            // types and group types take the list branch.
            if (propertyEntityContext is IDeviceContext)
            {
                var basicPropertyContextType = typeof(BasicPropertyContext<>).MakeGenericType(propertyType);
                var basicPropertyContext =
                    Activator.CreateInstance(basicPropertyContextType, comparator, typedValue, property, propertyEntityContext)
                        as IExpressionContext;
                return basicPropertyContext!;
            }
            else
            {
                var basicPropertyContextType = typeof(BasicListPropertyContext<>).MakeGenericType(propertyType);
                // Constructor arguments are comparator, typed value, the all flag, property and
                // entity, in that order; a mismatch makes Activator throw.
                var basicPropertyContext =
                    Activator.CreateInstance(
                            basicPropertyContextType,
                            comparator,
                            typedValue,
                            context.expressionProperty().all != null ? true : false,
                            property,
                            propertyEntityContext)
                        as IExpressionContext;
                return basicPropertyContext!;
            }
        }

        /// <summary>
        /// Used for action targets, where several device ids may be given; otherwise it accepts the
        /// same type and group type forms as the single-entity overload.
        /// </summary>
        private IEntityContext VisitEntity(MultiDeviceEntityContext context)
        {
            if (context.multiDevice() != null)
            {
                return VisitDevice(context.multiDevice());
            }
            if (context.type() != null)
            {
                return VisitType(context.type());
            }
            if (context.groupType() != null)
            {
                return VisitGroupType(context.groupType());
            }

            throw new ArgumentException();
        }

        /// <summary>
        /// Used for event conditions, where only one device id is accepted.
        /// </summary>
        private IEntityContext VisitEntity(EntityContext context)
        {
            if (context.device() != null)
            {
                return VisitDevice(context.device());
            }
            if (context.type() != null)
            {
                return VisitType(context.type());
            }
            if (context.groupType() != null)
            {
                return VisitGroupType(context.groupType());
            }

            throw new ArgumentException();
        }

        /// <summary>
        /// Resolves the entity on the left side of a basic comparison; a node with none of the
        /// three forms throws.
        /// </summary>
        private IEntityContext VisitExpressionProperty(ExpressionPropertyContext context)
        {
            if (context.device() != null)
            {
                return VisitDevice(context.device());
            }
            if (context.type() != null)
            {
                return VisitType(context.type());
            }
            if (context.groupType() != null)
            {
                return VisitGroupType(context.groupType());
            }

            throw new ArgumentException();
        }

        /// <summary>
        /// Each id is validated in list order, and the first invalid one throws. Duplicate ids are
        /// not removed at this step.
        /// </summary>
        private IDeviceContext VisitDevice(MultiDeviceContext context)
        {
            var deviceIds = context.INT().Select(node => Int32.Parse(node.GetText())).ToList();
            deviceIds.ForEach(ValidateDeviceId);
            return new Dratavo.IoT.ManagementServer.Rules.Context.Entities.DeviceContext(deviceIds);
        }

        private IDeviceContext VisitDevice(DeviceContext context)
        {
            var deviceId = Int32.Parse(context.deviceId.Text);
            ValidateDeviceId(deviceId);
            return new Dratavo.IoT.ManagementServer.Rules.Context.Entities.DeviceContext(deviceId);
        }

        /// <summary>
        /// The type id must exist according to the helper; otherwise ArgumentException.
        /// </summary>
        private ITypeContext VisitType(TypeContext context)
        {
            var typeId = Int32.Parse(context.typeId.Text);
            ValidateDeviceTypeId(typeId);
            return new Dratavo.IoT.ManagementServer.Rules.Context.Entities.TypeContext(typeId);
        }

        /// <summary>
        /// Parses and validates a standalone group id into a group context.
        /// </summary>
        private IGroupContext VisitGroup(GroupContext context)
        {
            var groupId = Int32.Parse(context.groupId.Text);
            ValidateDeviceGroupId(groupId);
            return new Dratavo.IoT.ManagementServer.Rules.Context.Entities.GroupContext(groupId);
        }

        /// <summary>
        /// Both ids are parsed before either is checked. The group is validated before the type, so
        /// when both are invalid the group error is reported.
        /// </summary>
        private IGroupTypeContext VisitGroupType(GroupTypeContext context)
        {
            var groupId = Int32.Parse(context.group().groupId.Text);
            var typeId = Int32.Parse(context.type().typeId.Text);
            ValidateDeviceGroupId(groupId);
            ValidateDeviceTypeId(typeId);
            return new Dratavo.IoT.ManagementServer.Rules.Context.Entities.GroupTypeContext(groupId, typeId);
        }

        /// <summary>
        /// The quoted form lets a property name be given that the baseProperty rule would not
        /// match; surrounding quotes are trimmed.
        /// </summary>
        private string VisitProperty(PropertyContext context)
        {
            if (context.SQUOTESTRING() != null)
            {
                return context.SQUOTESTRING().GetText().Trim('\'');
            }
            else
            {
                return context.baseProperty().GetText();
            }
        }

        /// <summary>
        /// Every value kind comes back as its raw text, for example 2.5 for a float. Conversion to
        /// a typed value happens later in GetTypedValue, using the target property's type.
        /// </summary>
        private string VisitValue(ValueContext context)
        {
            if (context.SQUOTESTRING() != null)
            {
                return context.SQUOTESTRING().GetText().Trim('\'');
            }
            else if (context.INT() != null)
            {
                return context.INT().GetText();
            }
            else if (context.FLOAT() != null)
            {
                return context.FLOAT().GetText();
            }
            else if (context.ID() != null)
            {
                return context.ID().GetText();
            }
            else
            {
                throw new ArgumentException();
            }
        }

        /// <summary>
        /// Linear search that returns the first selection whose id matches. VisitRule rejects
        /// duplicate ids, so there is at most one match; an unknown id throws.
        /// </summary>
        private IEntityContext GetSelectionEntityContext(IList<ISelectionContext> selectionContexts, string selection)
        {
            foreach(var selectionContext in selectionContexts)
            {
                if (selectionContext.Selection.Equals(selection))
                {
                    return selectionContext.SelectionEntityContext;
                }
            }

            throw new ArgumentException($"Selection id '{selection}' used in the THEN part of the rule is invalid.");
        }

        private void ValidateDeviceId(int id)
        {
            if (!ruleValidator.IsValidDevice(id))
            {
                throw new ArgumentException($"Invalid device '{id}'.");
            }
        }

        private void ValidateDeviceGroupId(int id)
        {
            if (!ruleValidator.IsValidDeviceGroup(id))
            {
                throw new ArgumentException($"Invalid device group '{id}'.");
            }
        }

        private void ValidateDeviceTypeId(int id)
        {
            if (!ruleValidator.IsValidDeviceType(id))
            {
                throw new ArgumentException($"Invalid device type '{id}'.");
            }
        }

        /// <summary>
        /// ToDictionary throws ArgumentException if two inputs share a name, for example a=1 and
        /// a=2, before the helper is consulted. The call must be valid for every device type in the
        /// list, and the first failing type is reported.
        /// </summary>
        private void ValidateAction(IList<int> deviceTypeIds, string action, IList<IAssignmentContext> inputs)
        {
            var actionInputs = inputs.ToDictionary(x => x.Assignee, x => x.Value);
            foreach(var deviceTypeId in deviceTypeIds)
            {
                if (!ruleValidator.IsValidActionCall(deviceTypeId, action, actionInputs))
                {
                    throw new ArgumentException($"Invalid action call '{action}' for device type '{deviceTypeId}'.");
                }
            }
        }

        /// <summary>
        /// Returns nothing and depends on GetPropertyType and GetTypedValue throwing on failure.
        /// The converted value is discarded, and every listed device type must accept both the
        /// property and the value.
        /// </summary>
        private void ValidatePropertySetter(IList<int> deviceTypeIds, string property, string value)
        {
            foreach (var deviceTypeId in deviceTypeIds)
            {
                var type = GetPropertyType(deviceTypeId, property);
                GetTypedValue(type, value, property, deviceTypeId);
            }
        }

        private void ValidateEvent(int deviceTypeId, string @event)
        {
            if (!ruleValidator.IsValidEvent(deviceTypeId, @event))
            {
                throw new ArgumentException($"Invalid event '{@event}' for device type '{deviceTypeId}'.");
            }
        }

        /// <summary>
        /// For devices, each device's type is looked up and the types are deduplicated with a
        /// HashSet: devices 3, 4 and 7, where 3 and 4 share type 10 and 7 has type 12, give two
        /// ids. HashSet enumeration order is unspecified, so callers taking index 0 get one of
        /// these types with no fixed choice.
        /// </summary>
        private IList<int> GetDeviceTypeIds(IEntityContext context)
        {
            if (context is IDeviceContext deviceContext)
            {
                var deviceTypeIds = new HashSet<int>();
                foreach (var deviceId in deviceContext.Ids)
                {
                    int deviceTypeId;
                    if (!ruleValidator.TryGetDeviceType(deviceId, out deviceTypeId))
                    {
                        // A device whose type cannot be resolved rejects the whole rule.
                        throw new ArgumentException($"Failed to find device type of device '{deviceId}'.");
                    }

                    deviceTypeIds.Add(deviceTypeId);
                }

                return deviceTypeIds.ToList();
            }

            if (context is ITypeContext typeContext)
            {
                return typeContext.Ids;
            }

            // A group type contributes exactly its one type id; the group id is not used here.
            if (context is IGroupTypeContext groupTypeContext)
            {
                return new List<int> { groupTypeContext.TypeId };
            }

            throw new ArgumentException($"Invalid rule entity context.");
        }

        /// <summary>
        /// Connect properties are checked first. They skip the per-device-type validity check and
        /// the IComparable check, needing only a supported type. Other properties must be valid for
        /// the device type, have a known type, and implement IComparable. Setters call this too, so
        /// a property whose type is not comparable is rejected there as well.
        /// </summary>
        private Type GetPropertyType(int deviceTypeId, string property)
        {
            if (ruleValidator.IsConnectProperty(property))
            {
                if (!ruleValidator.TryGetConnectPropertyType(property, out var connectPropertyType))
                {
                    throw new ArgumentException($"The type of property '{property}' is not supported");
                }

                return connectPropertyType;
            }

            if (!ruleValidator.IsValidDeviceTypeProperty(deviceTypeId, property))
            {
                throw new ArgumentException($"Property '{property}' is invalid for device type '{deviceTypeId}'.");
            }

            if (!ruleValidator.TryGetPropertyType(deviceTypeId, property, out var propertyType))
            {
                throw new ArgumentException($"The type of property '{property}' for device type '{deviceTypeId}' is not supported.");
            }

            if (!typeof(IComparable).IsAssignableFrom(propertyType))
            {
                throw new ArgumentException($"The type of property '{property}' for device type '{deviceTypeId}' cannot be used in an expression.");
            }

            return propertyType;
        }

        /// <summary>
        /// Calls the helper's generic TryConvertStringValue&lt;T&gt;, with T chosen only at
        /// runtime, by closing the method over propertyType through reflection.
        /// </summary>
        private object GetTypedValue(Type propertyType, string value, string property, int deviceTypeId)
        {
            var methodInfo = typeof(IRuleValidationHelper).GetMethod("TryConvertStringValue");
            var genericMethod = methodInfo!.MakeGenericMethod(propertyType);
            // Slot 1 stands for the out parameter. Invoke writes the converted value back into
            // this array, and that boxed value is what the method returns.
            var paramsArray = new object[] { value, null! };
            var result = (bool)genericMethod.Invoke(ruleValidator, paramsArray)!;

            // A false result means the string cannot be converted to the property's type, and the
            // rule is rejected.
            if (!result)
            {
                throw new ArgumentException($"Value '{value}' used in rule expressions is incompatible with the type of property '{property}' for device type '{deviceTypeId}'.");
            }

            return paramsArray[1];
        }
    }
}
