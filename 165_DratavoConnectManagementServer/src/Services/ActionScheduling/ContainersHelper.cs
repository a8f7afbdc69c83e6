/*
 * Works out how many associated ids a batch can process with the resources that are free now. It
 * takes the smallest count over every resource type the batch uses and caps the result at
 * int.MaxValue.
 */
using System;
using Dratavo.Connect.Common.ResourceManagement;
using Dratavo.Connect.ManagementServer.Services.ResourceManagement;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling
{
    public static class ContainersHelper
    {
        public static int CalculateMaxPossibleUnitsToProcessCommon(IResourcesRecord availableResourcesState, IResourcesRecord processingRequirementsBase, IResourcesRecord processingRequirementsPerId)
        {
            // Per ResourceTypeIds:
            // availableResourcesState[rt] - processingRequirementsBase[rt] / processingRecordsPerId[rt]
            long numberOfItemsToProcess = long.MaxValue;
            // For each type, the fixed batch cost is subtracted first and the rest is divided by
            // the per-id cost; free 10, base 4 and 2 per id gives (10 - 4) / 2 = 3.
            foreach (ResourceTypeIds resourceTypeId in ResourcesSet.Types)
            {
                long freeAmount = availableResourcesState[resourceTypeId];
                bool caringAboutCurrentResourceType = false;
                var amountForBatch = processingRequirementsBase == null ? 0 : processingRequirementsBase[resourceTypeId];
                if (amountForBatch > 0)
                {
                    caringAboutCurrentResourceType = true;
                    freeAmount -= amountForBatch;
                }
                // If the base cost alone does not fit, the limit is 0; otherwise it is unlimited
                // unless a per-id cost narrows it below.
                long localNumberOfItemsToProceed = freeAmount >= 0 ? long.MaxValue : 0;
                freeAmount = freeAmount > 0 ? freeAmount : 0;

                var amountPerId = processingRequirementsPerId == null ? 0 : processingRequirementsPerId[resourceTypeId];
                // Integer division rounds down, so 5 free at 2 per id allows 2; a free amount
                // clamped to 0 gives 0.
                if (amountPerId > 0)
                {
                    caringAboutCurrentResourceType = true;
                    localNumberOfItemsToProceed = freeAmount / amountPerId;
                }

                // Types with neither a positive base cost nor a positive per-id cost are skipped,
                // so when no type applies the count stays long.MaxValue and is returned as
                // int.MaxValue.
                if (caringAboutCurrentResourceType)
                {
                    // leave out resources that do not apply to the current batch
                    numberOfItemsToProcess = Math.Min(numberOfItemsToProcess, localNumberOfItemsToProceed);
                }
            }

            return numberOfItemsToProcess > int.MaxValue ? int.MaxValue : (int)numberOfItemsToProcess;
        }
    }
}
