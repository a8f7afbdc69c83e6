/*
 * Checks that the common unit calculation returns zero while the per-run resource is used up. With
 * both email workers busy no run can start, however many message operations are still free.
 */
using System.Linq;
using Dratavo.Connect.Common.ResourceManagement;
using Dratavo.Connect.ManagementServer.Services.ActionScheduling;
using Dratavo.Connect.ManagementServer.Services.ResourceManagement;
using Dratavo.Connect.Telemetry;
using Microsoft.Extensions.Options;
using Xunit;

namespace Dratavo.Connect.ManagementServer.Tests;

public class ContainersHelperTests
{
    [Fact]
    public void NoUnitFitsWhileEveryWorkerOfTheRunIsBusy()
    {
        // Two email workers and ten email messages.
        var monitor = new ResourceMonitor(MetricsStaticService.Instance, Options.Create(new ResourcesConfiguration
        {
            ResourceConfiguration = ResourcesSet.Types.Select(typeId => new ResourceConfiguration
            {
                TypeId = typeId,
                Threshold = typeId == ResourceTypeIds.EmailWorkers ? 2 : 10
            }).ToList()
        }));
        // Both email workers are busy.
        monitor.ChangeResource(ResourceTypeIds.EmailWorkers, 2);

        // The email queue's prices: one worker per run, one message per bucket.
        var maxUnits = ContainersHelper.CalculateMaxPossibleUnitsToProcessCommon(
            ResourcesCollection.AvailableValuesFrom(monitor.GetSnapshot()),
            new ResourcesCollection(new ResourcesIdValuePair(ResourceTypeIds.EmailWorkers, 1)),
            new ResourcesCollection(new ResourcesIdValuePair(ResourceTypeIds.SentEmailOperations, 1)));

        // Ten message operations are free, which alone would allow ten units; the zero comes from
        // the price of one worker per run against no free workers.
        Assert.Equal(0, maxUnits);
    }
}
