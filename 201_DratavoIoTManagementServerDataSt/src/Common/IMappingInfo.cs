/*
 * Destination-to-source property mapping, keyed by the destination string.
 */
using System.Collections.Generic;

namespace Dratavo.IoT.ManagementServer.DataStructures.Common
{
    public interface IMappingInfo
    {
        Dictionary<string, MappingPropertyInfo> DstToSrcMapping { get; }
    }
}
