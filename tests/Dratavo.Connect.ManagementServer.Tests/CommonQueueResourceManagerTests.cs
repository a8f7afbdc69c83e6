using System.Linq;
using Dratavo.Connect.Common.ResourceManagement;
using Dratavo.Connect.ManagementServer.Services.ActionScheduling;
using Dratavo.Connect.ManagementServer.Services.ResourceManagement;
using Dratavo.Connect.Telemetry;
using Microsoft.Extensions.Options;
using Xunit;

namespace Dratavo.Connect.ManagementServer.Tests;

public class CommonQueueResourceManagerTests
{
    [Fact]
    public void SpendLimitStaysWithinTheMaximumForKindsThatHaveMoreFree()
    {
        // Four of every resource, and 1000 file-store transactions.
        var monitor = new ResourceMonitor(MetricsStaticService.Instance, Options.Create(new ResourcesConfiguration
        {
            ResourceConfiguration = ResourcesSet.Types.Select(typeId => new ResourceConfiguration
            {
                TypeId = typeId,
                Threshold = typeId == ResourceTypeIds.FsRelatedActiveTransactions ? 1000 : 4
            }).ToList()
        }));

        // Set up as the file-store queue does: one transaction per unit and one worker per run,
        // at most 100 units a run.
        var manager = new CommonQueueResourceManager("FsRelatedQueue", monitor)
        {
            ProcessingRequirementsPerId = new ResourcesCollection(
                new ResourcesIdValuePair(ResourceTypeIds.FsRelatedActiveTransactions, 1)),
            ProcessingRequirementsBase = new ResourcesCollection(
                new ResourcesIdValuePair(ResourceTypeIds.FsRelatedActiveTransactionsWorkers, 1)),
        };
        manager.MaxPossibleRequirements = new ActionSchedulerQueueConfig { MaxUnitsAmountToProcess = 100 }
            .GetMaximalPossibleRequirement(monitor, manager.ProcessingRequirementsPerId, manager.ProcessingRequirementsBase);

        // 950 transactions are busy, so 50 are left, while all four workers are free.
        monitor.ChangeResource(ResourceTypeIds.FsRelatedActiveTransactions, 950);

        var maxResourcesWeCanSpend = manager.GetMaxResourcesWeCanSpend(monitor.GetSnapshot());

        Assert.Equal(50, maxResourcesWeCanSpend[ResourceTypeIds.FsRelatedActiveTransactions]);
        Assert.Equal(1, maxResourcesWeCanSpend[ResourceTypeIds.FsRelatedActiveTransactionsWorkers]);
    }
}
