using System.Collections.Generic;

namespace Dratavo.Connect.SemanticEngine.Assignments
{
    /// <summary>
    /// Represents an operation and all of its inputs as a key-value pair.
    /// </summary>
    public class OperationAssignment
    {
        /// <summary>
        /// Get/Set unique operation key.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Key value pair of: input id - value.
        /// </summary>
        public Dictionary<string, string> Inputs { get; } = new Dictionary<string, string>();
    }
}
