/*
 * Stores destination-to-source property mappings keyed by the lower-cased destination name,
 * optionally seeded from an existing dictionary.
 */
using System.Collections.Generic;

namespace Dratavo.Connect.ManagementServer.DataStructures.Common
{
    public class MappingInfo : IMappingInfo
    {
        public Dictionary<string, MappingPropertyInfo> DstToSrcMapping { get; private set; }

        public MappingInfo()
        {
            DstToSrcMapping = new Dictionary<string, MappingPropertyInfo>();
        }

        public MappingInfo(Dictionary<string, MappingPropertyInfo> viewToModelMapping) : this()
        {
            if (viewToModelMapping != null)
            {
                foreach (var i in viewToModelMapping)
                    DstToSrcMapping.Add(i.Key.ToLower(), i.Value);
            }
        }
    }
}
