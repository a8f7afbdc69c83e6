using Dratavo.IoT.RuleEngine.RuleContext.Events;
using Dratavo.IoT.RuleEngine.RuleContext.Expressions;

namespace Dratavo.IoT.ManagementServer.Rules.Context.Selections
{
    /// <summary>
    /// Selection context representation.
    /// </summary>
    public class SelectionContext : ISelectionContext
    {
        /// <summary>
        /// Selection. (e.g. device, device.ext1)
        /// </summary>
        public string Selection { get; }

        /// <summary>
        /// Entity context.
        /// </summary>
        public ISelectionEntityContext SelectionEntityContext { get; }

        /// <summary>
        /// Event context.
        /// </summary>
        public IEventContext EventContext { get; }

        /// <summary>
        /// Expression context.
        /// </summary>
        public IExpressionContext ExpressionContext { get; }

        /// <summary>
        /// Selection context representation.
        /// </summary>
        /// <param name="selection">Selection. (e.g. device, device.ext1)</param>
        /// <param name="selectionEntityContext">Entity context.</param>
        /// <param name="eventContext">Event context.</param>
        /// <param name="expressionContext">Expression context.</param>
        public SelectionContext(string selection, ISelectionEntityContext selectionEntityContext, IEventContext eventContext, IExpressionContext expressionContext)
        {
            // All four references are kept as given, with no null check here. The properties are
            // get-only and assigned only in this constructor, so the selection cannot be
            // re-pointed after construction. Objects passed in are shared with the caller, not
            // copied.
            Selection = selection;
            SelectionEntityContext = selectionEntityContext;
            EventContext = eventContext;
            ExpressionContext = expressionContext;
        }
    }
}
