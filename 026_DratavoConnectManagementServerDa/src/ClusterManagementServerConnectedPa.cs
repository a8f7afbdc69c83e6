/*
 * Links a management server component id to a connected component id and its component type, with
 * a navigation to the management server record.
 */
using Dratavo.Connect.Common;

namespace Dratavo.Connect.ManagementServer.DataStructures
{
    public class ClusterManagementServerConnectedPa
    {
        public string ManagementServerComponentId { get; set; }
        public string ConnectedPaComponentId { get; set; }
        public ComponentType PaComponentType { get; set; }
        public virtual ClusterManagementServer ManagementServerComponent { get; set; }
    }
}
