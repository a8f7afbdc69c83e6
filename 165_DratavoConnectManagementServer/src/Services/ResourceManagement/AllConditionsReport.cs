/*
 * Holds, for each resource type, a map from condition origin to one ConditionInfo with the origin,
 * the related resource types and the ConditionMeet flag.
 */
using System.Collections.Generic;
using Dratavo.Connect.Common.ResourceManagement;

namespace Dratavo.Connect.ManagementServer.Services.ResourceManagement;

public class AllConditionsReport
{
    public AllConditionsReport()
    {
        // Info has no setter, so the outer dictionary is created here and callers fill it and the
        // inner dictionaries in place.
        Info = new();
    }

    public Dictionary<ResourceTypeIds, Dictionary<ResourceConditionOrigins, ConditionInfo>> Info { get; }

    public class ConditionInfo
    {
        public ResourceConditionOrigins Origin { get; set; }
        public IEnumerable<ResourceTypeIds> RelatedResources { get; set; }
        public bool ConditionMeet { get; set; }
    }
}
