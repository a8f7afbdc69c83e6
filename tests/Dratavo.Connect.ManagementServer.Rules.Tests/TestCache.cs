using System.Collections.Generic;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.Telemetry;

namespace Dratavo.Connect.ManagementServer.Rules.Tests;

/// <summary>
/// Builds the management server's cache the way the server wires it, filled in memory (the database
/// load needs SQL Server). Device type 10 has the child type 11; group 100 has the child group 101.
/// </summary>
internal static class TestCache
{
    private sealed class NoTelemetry : ITelemetryService
    {
        public T GetTelemetryHub<T>(string id) where T : ITelemetryHub => default;
    }

    public static CacheManager Create()
    {
        var telemetry = new NoTelemetry();
        var cache = new CacheManager(
            new CacheManagerDevice(telemetry, null, new DeviceInternalInfoCache(telemetry, null)),
            new CacheManagerDeviceGroup(telemetry, null),
            new CacheDeviceActivityRepeats(telemetry),
            telemetry);
        cache.UpdateTypeStructure([(10, null), (11, 10)]);
        cache.GetCacheManagerDeviceGroup().UpsertDeviceGroupInMemory(new DeviceGroup { Id = 100, GroupName = "Site" });
        cache.GetCacheManagerDeviceGroup().UpsertDeviceGroupInMemory(new DeviceGroup { Id = 101, GroupName = "Floor", ParentId = 100 });
        return cache;
    }

    /// <summary>
    /// Enrolls an approved device of the given type and returns its id.
    /// </summary>
    public static int AddDevice(CacheManager cache, int deviceTypeId, string name, Dictionary<string, string> state = null)
    {
        var template = new DeviceTemplate("internal-" + name, new DeviceType { Id = deviceTypeId }, null, null, null, "fp-" + name, name, false);
        cache.AddDevicesByTemplates([template]);
        cache.GetCacheManagerDevice().UpdateDeviceState(template.DeviceId, state, new SyntheticDTO { Approved = true });
        return template.DeviceId;
    }
}
