/*
 * Computes how many units fit into the available resources, given a fixed base requirement and a
 * per-unit requirement for each resource type.
 */
using Dratavo.IoT.Common.ResourceManagement;
using Dratavo.IoT.ManagementServer.Services.ResourceManagement;



namespace Dratavo.IoT.ManagementServer.Services.ActionScheduling;

public static class ContainersHelper
{
    public static int CalculateMaxPossibleUnitsToProcessCommon
        (IResourcesRecord availableResourcesState, IResourcesRecord processingRequirementsBase, IResourcesRecord processingRequirementsPerId)
    {
        long result = long.MaxValue;

        foreach (ResourceTypeIds type in ResourcesSet.Types)
        {
            long available = availableResourcesState[type];
            bool hasLimitType = false;

            long baseRequirement = processingRequirementsBase?[type] ?? 0;
            if (baseRequirement > 0)
            {
                hasLimitType = true;
                available -= baseRequirement;
            }

            // If the base requirement alone exceeds what is available, this type allows zero
            // units: 10 available minus base 12 gives -2, so max is 0 even with no per-unit need.
            long max = available >= 0 ? long.MaxValue : 0;
            available = available > 0 ? available : 0;

            long perUnitRequirement = processingRequirementsPerId?[type] ?? 0;
            if (perUnitRequirement > 0)
            {
                hasLimitType = true;
                // For example, 10 available, base 2 and 3 per unit leave 8, and 8 / 3 gives 2
                // units.
                max = available / perUnitRequirement;
            }

            // Types that require nothing do not constrain the result; with no constraining type at
            // all, long.MaxValue is clamped to int.MaxValue.
            if (hasLimitType)
            {
                result = Math.Min(result, max);
            }
        }

        return result <= int.MaxValue ? (int)result : int.MaxValue;
    }
}
