using Dratavo.Connect.Common;

namespace Dratavo.Connect.ManagementServer.WebEntities.Canvas
{
    /// <summary>
    /// Paged query parameter for cavas items
    /// </summary>
    public class CanvasItemsQuery : ItemsQuery
    {
        /// <summary>
        /// If true, retrieved canvasses will include includes the list of ancestral techinh Ids.
        /// </summary>
        public bool IncludeAncestors { get; set; } = true;

        /// <summary>
        /// If true, retrieved canvasses will include hidden canvasses (if server supports).
        /// </summary>
        public bool IncludeHidden { get; set; } = true;

        /// <summary>
        /// If specified, results will be restricted to canvasses that support the specified device amongst other filters.
        /// </summary>
        public int? DeviceTypeId { get; set; }

        /// <summary>
        /// If specified, results will be restricted to canvasses that support the specified model name amongst other filters.
        /// </summary>
        public string? ModelName { get; set; }
    }
}
