using System;

using Dratavo.IoT.RuleEngine.RuleContext.Expressions.Basic;

namespace Dratavo.IoT.ManagementServer.Rules.Context.Expressions
{
    /// <summary>
    /// Interface for basic expression context with a list that has a property and an entity context.
    /// </summary>
    /// <typeparam name="T">Type of comparands for the basic comparison.</typeparam>
    public interface IBasicListPropertyContext<out T> : IBasicListExpressionContext<T>, IPropertyExpressionContext where T : IComparable
    {  
    }
}
