namespace Dratavo.Connect.SemanticEngine.Assignments
{
    /// <summary>
    /// Represents a partial property whose value set.
    /// </summary>
    public class PropertyAssignment
    {
        /// <summary>
        /// Get/Set unique property key. This is a running property id.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Property value
        /// </summary>
        public string Value { get; set; }
    }
}
