/*
 * Checks that approving a device whose id appears twice in one manual approval request approves it
 * only once, runs rules for it once and tells the enrolment listener once. Each collaborator is a
 * fake that answers calls by method name. The device cache fake records approvals in a set and
 * throws on a second UpdateDeviceState for the same id, so a duplicate approval fails the test
 * outright. Rule runs and listener calls are gathered into lists and compared at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Rules.Engine2;
using Dratavo.Connect.ManagementServer.Services;
using Dratavo.Connect.ManagementServer.Services.Configuration;
using Dratavo.Connect.ManagementServer.Services.Database.Helpers;
using Dratavo.Connect.ManagementServer.Services.Database.Licensing;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ManagementServer.Services.Rules;
using Xunit;
using static Dratavo.Connect.ManagementServer.Tests.DataReportingAccessControlTests;

namespace Dratavo.Connect.ManagementServer.Tests;

public class DeviceApprovalServiceTests
{
    [Fact]
    public async Task ADeviceListedTwiceInAManualApprovalIsApprovedAndAnnouncedOnce()
    {
        // Device 5 (type 2, not counted by the licence) waits for approval in the device cache.
        var approved = new HashSet<int>();
        // The approved-device count follows the set, so it is 0 before approval and 1 after;
        // HashSet.Add returns false for an id already present, which turns a second approval of
        // device 5 into an exception.
        var cacheDevice = Fake<ICacheManagerDevice>.Create((method, args) => method.Name switch
        {
            nameof(ICacheManagerDevice.GetApprovedAndNotDeletedDevicesCount) => approved.Count,
            nameof(ICacheManagerDevice.GetDeviceTypeId) => 2,
            nameof(ICacheManagerDevice.IsLicensedDeviceType) => false,
            nameof(ICacheManagerDevice.GetDeviceExists) => (int)args[0]! == 5,
            nameof(ICacheManagerDevice.GetApproved) => approved.Contains((int)args[0]!),
            nameof(ICacheManagerDevice.GetDeleted) => false,
            nameof(ICacheManagerDevice.UpdateDeviceState) => approved.Add((int)args[0]!) ? new HashSet<string>() : throw new InvalidOperationException("approved twice"),
            _ => throw new NotSupportedException(method.Name)
        });
        var cache = Fake<ICacheManager>.Create((method, args) => method.Name switch
        {
            nameof(ICacheManager.GetCacheManagerDevice) => cacheDevice,
            nameof(ICacheManager.SyncToDBNowBlockingAsync) => Task.CompletedTask,
            _ => throw new NotSupportedException(method.Name)
        });
        // Every licence call returns a limit of 100 devices, well above the single device approved
        // here.
        var licenses = Fake<ILicenseDatabaseService>.Create((method, args) => new License { DeviceLimit = 100 });
        var filtering = Fake<IUserRolesFilteringHelper>.Create((method, args) => (int?)1);
        var audit = Fake<IAuditLoggingService>.Create((method, args) => null);
        var storedProperties = Fake<IStoredPropertyService>.Create((method, args) => null);
        var checkin = Fake<ICheckinUtilityService>.Create((method, args) => Task.CompletedTask);
        var ruleRuns = new List<int>();
        var rules = Fake<IRulesService2>.Create((method, args) =>
        {
            // Each rule run appends the device ids from its RuleFilters argument, so two runs for
            // device 5 would give [5, 5] and fail the first assertion.
            ruleRuns.AddRange(((RuleFilters)args[0]!).deviceIds);
            return Task.CompletedTask;
        });
        var deviceTypes = Fake<IDeviceTypesInMemoryService>.Create((method, args) => new List<int>());
        // Collaborators that this approval path does not use are passed as null.
        var service = new DeviceApprovalService(null!, licenses, null!, null!, checkin, null!, null!, null!, null!, null!, null!,
            cache, rules, deviceTypes, null!, audit, filtering, null!, storedProperties);
        var enrolled = new List<int>();
        service.RegisterDeviceEnrolledListener((context, devices) => enrolled.AddRange(devices));

        // The request names device 5 twice and passes no context.
        await service.ApproveDevicesAsync(null!, new[] { 5, 5 });

        // Comparing against a one-element array checks both which device was handled and that it
        // was handled once.
        Assert.Equal(new[] { 5 }, ruleRuns);
        Assert.Equal(new[] { 5 }, enrolled);
    }
}
