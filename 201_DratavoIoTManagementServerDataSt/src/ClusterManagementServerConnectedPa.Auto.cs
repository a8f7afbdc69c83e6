/*
 * Pairs a management server component id with the id and component type of a connected component,
 * and exposes the matching ClusterManagementServer through a navigation property.
 */
using Dratavo.IoT.Common;

namespace Dratavo.IoT.ManagementServer.DataStructures
{

    public class ClusterManagementServerConnectedPa
    {

        public string ManagementServerComponentId
        {
            get; set;
        }

        public string ConnectedPaComponentId
        {
            get; set;
        }

        public ComponentType PaComponentType
        {
            get; set;
        }

        public virtual ClusterManagementServer ManagementServerComponent
        {
            get; set;
        }

    }

}
