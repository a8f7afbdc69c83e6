namespace Dratavo.IoT.ManagementServer.WebEntities.Canvas
{
    /// <summary>
    /// Represents the creator of a canvas
    /// </summary>
    public enum CanvasUserEnum
    {
        /// <summary>
        /// System defined canvas
        /// </summary>
        SystemDefined,

        /// <summary>
        /// User defined canvas
        /// </summary>
        UserDefined,

        /// <summary>
        /// Both
        /// </summary>
        All
    }
}
