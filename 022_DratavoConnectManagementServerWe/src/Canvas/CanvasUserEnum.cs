namespace Dratavo.Connect.ManagementServer.WebEntities.Canvas
{
    /// <summary>
    /// Defines the types of users recognized to create and modify canvases
    /// </summary>
    public enum CanvasUserEnum
    {
        /// <summary>
        /// The system by default
        /// </summary>
        SystemDefined = 0,
        /// <summary>
        /// Other users known in the system
        /// </summary>
        UserDefined = 1,
        /// <summary>
        /// All users in the system.
        /// </summary>
        All = 2,
    }
}
