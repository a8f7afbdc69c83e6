using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Connect.ManagementServer.DataStructures.Reports;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.Database.Helpers;
using Dratavo.Connect.ManagementServer.Services.DataCollection;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Xunit;

namespace Dratavo.Connect.ManagementServer.Tests;

public class DataReportingAccessControlTests
{
    [Fact]
    public async Task ReportsWithDeviceTypesTheUserMayNotSeeAreRestricted()
    {
        // The user may see device type 1 only; both types exist.
        var helper = Fake<IUserRolesFilteringHelper>.Create((method, args) =>
        {
            // Calls are matched by method name; any other call throws so the test fails on it.
            switch (method.Name)
            {
                case nameof(IUserRolesFilteringHelper.GetAllowedDeviceTypesAsQuery):
                    // Index 1 is the out argument, and the proxy copies it back to the caller.
                    // Only the device-type query gets true; every query itself is null.
                    args[1] = true;
                    return null;
                case nameof(IUserRolesFilteringHelper.GetAllowedDeviceGroupsAsQuery):
                case nameof(IUserRolesFilteringHelper.GetAllowedDevicesAsQuery):
                    args[1] = false;
                    return null;
                case nameof(IUserRolesFilteringHelper.CheckDeviceTypeIdIsAllowed):
                    return (int)args[1] == 1;
                case nameof(IUserRolesFilteringHelper.CheckDeviceTypeIdsAreAllowed):
                    return ((IEnumerable<int>)args[1]).All(id => id == 1);
                case nameof(IUserRolesFilteringHelper.GetDeviceTypesIdsAllowedForUser):
                    return ((IEnumerable<int>)args[1]).Where(id => id == 1).ToList();
                default:
                    throw new NotSupportedException(method.Name);
            }
        });
        // Report 7 has types 1 and 2 (partly visible), report 8 only type 2 (not visible), report
        // 9 only type 1 (fully visible).
        var reports = Fake<ISavedReportQueryDatabaseService>.Create((method, args) =>
            method.Name == nameof(ISavedReportQueryDatabaseService.GetAllReportQueryDeviceTypeIdsAsync)
                ? Task.FromResult<IReadOnlyList<SavedReportQueryToDeviceTypeIds>>(new List<SavedReportQueryToDeviceTypeIds>
                {
                    new() { SavedReportQueryId = 7, DeviceTypeId = 1 },
                    new() { SavedReportQueryId = 7, DeviceTypeId = 2 },
                    new() { SavedReportQueryId = 8, DeviceTypeId = 2 },
                    new() { SavedReportQueryId = 9, DeviceTypeId = 1 },
                })
                : throw new NotSupportedException(method.Name));
        var deviceTypes = Fake<IDeviceTypesInMemoryService>.Create((method, args) =>
            method.Name == nameof(IDeviceTypesInMemoryService.GetAllDeviceTypeIds)
                ? new[] { 1, 2 }
                : throw new NotSupportedException(method.Name));

        var accessControl = new DataReportingAccessControl(helper, reports, deviceTypes);
        // The fakes never read the user argument, so null is passed.
        var restricted = await accessControl.GetRestrictedSavedReportQueryIdsAsync(null!, CancellationToken.None);

        Assert.Equal(new[] { 8 }, restricted.FullyRestrictedIds.OrderBy(x => x));
        Assert.Equal(new[] { 7 }, restricted.PartiallyRestrictedIds.OrderBy(x => x));
    }

    /// <summary>
    /// Implements an interface by handing every call to one function; out arguments are written
    /// into the argument array.
    /// </summary>
    public class Fake<T> : DispatchProxy where T : class
    {
        /// <summary>
        /// Set by Create right after the proxy is built.
        /// </summary>
        private Func<MethodInfo, object?[], object?> handler = null!;

        public static T Create(Func<MethodInfo, object?[], object?> handler)
        {
            // The proxy is typed as T, so it is cast through object to reach its field.
            var proxy = Create<T, Fake<T>>();
            ((Fake<T>)(object)proxy).handler = handler;
            return proxy;
        }

        protected override object? Invoke(MethodInfo? targetMethod, object?[]? args) => handler(targetMethod!, args!);
    }
}
