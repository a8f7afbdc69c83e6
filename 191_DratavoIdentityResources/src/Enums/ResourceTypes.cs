namespace Dratavo.Identity.Resources.Enums
{
    /// <summary>
    /// Resource type enum.
    /// </summary>
    public enum ResourceTypes
    {
        /// <summary>
        /// Api resources
        /// </summary>
        APIRESOURCES = 1,

        /// <summary>
        /// Identity resources 
        /// </summary>
        IDENTITYRESOURCES = 2
    }
}
