namespace Dratavo.CloudLink.Abstractions.Data
{
    /// <summary>
    /// Represents a CloudLink Configuration API Action
    /// </summary>
    public enum ConfigurationAction
    {
        /// <summary>
        /// Add.
        /// </summary>
        Add = 0,

        /// <summary>
        /// Import.
        /// </summary>
        Import = 1,

        /// <summary>
        /// Remove.
        /// </summary>
        Remove = 2
    }
}
