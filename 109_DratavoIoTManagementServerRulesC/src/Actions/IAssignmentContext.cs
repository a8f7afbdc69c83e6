using System;

namespace Dratavo.IoT.ManagementServer.Rules.Context.Actions
{
    /// <summary>
    /// Assignment context.
    /// </summary>
    public interface IAssignmentContext
    {  
        /// <summary>
        /// Assignee. (e.g. device.name)
        /// </summary>
        String Assignee { get; }
        
        /// <summary>
        /// Value.
        /// </summary>
        string Value { get; }
    }
}
