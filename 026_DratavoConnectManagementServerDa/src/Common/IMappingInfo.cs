/*
 * Exposes a map from destination names to MappingPropertyInfo source entries.
 */
using System.Collections.Generic;

namespace Dratavo.Connect.ManagementServer.DataStructures.Common
{
    public interface IMappingInfo
    {
        Dictionary<string, MappingPropertyInfo> DstToSrcMapping { get; }
    }
}
