using Dratavo.IoT.RuleEngine.RuleContext.Events;
using Dratavo.IoT.RuleEngine.RuleContext.Expressions;

namespace Dratavo.IoT.ManagementServer.Rules.Context.Selections
{
    /// <summary>
    /// Interface for selection context.
    /// </summary>
    public interface ISelectionContext
    {
        /// <summary>
        /// Selection. (e.g. device, device.ext1)
        /// </summary>
        string Selection { get; }
        
        /// <summary>
        /// Entity context.
        /// </summary>
        ISelectionEntityContext SelectionEntityContext { get; }
        
        /// <summary>
        /// Event context.
        /// </summary>
        IEventContext EventContext { get; }
        
        /// <summary>
        /// Expression context.
        /// </summary>
        IExpressionContext ExpressionContext { get; }
    }
}
