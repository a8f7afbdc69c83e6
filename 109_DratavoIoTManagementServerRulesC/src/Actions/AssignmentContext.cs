using System;

using Dratavo.IoT.RuleEngine.RuleContext.Expressions;

namespace Dratavo.IoT.ManagementServer.Rules.Context.Actions
{
    /// <summary>
    /// Assignment context.
    /// </summary>
    public class AssignmentContext : IAssignmentContext
    {
        /// <summary>
        /// Assignee. (e.g. device.name)
        /// </summary>
        public String Assignee { get; }
        
        /// <summary>
        /// Value.
        /// </summary>
        public string Value { get; }

        /// <summary>
        /// Assignment context.
        /// </summary>
        /// <param name="assignee">Assignee. (e.g. device.name)</param>
        /// <param name="value">Value.</param>
        public AssignmentContext(string assignee, string value)
        {
            // Both strings are stored verbatim. Value is not parsed or converted here, and
            // assignee names such as device.name are not checked against known properties.
            Assignee = assignee;
            Value = value;
        }
    }
}
