using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Dratavo.Connect.ManagementServer.Rules.Tests;

public class CacheTests
{
    [Fact]
    public void Devices_and_groups_in_the_cache_are_found_by_type_group_and_state()
    {
        var cache = TestCache.Create();
        var printer = TestCache.AddDevice(cache, 11, "printer-1", new() { ["temp"] = "42" });
        var scanner = TestCache.AddDevice(cache, 10, "scanner-1");
        var groups = cache.GetCacheManagerDeviceGroup();
        groups.AddDevicesToGroup([printer], 101);

        // Type 11 is found under type 10 as well, so a type lookup includes subtypes. The order of
        // that lookup is not fixed, hence Order().
        Assert.Equal([printer, scanner], cache.LookupDeviceIdsByType(10).Order());
        Assert.Equal([printer], cache.LookupDeviceIdsByType(11));
        // Group 101 sits under group 100 ("/Site/Floor"), so a tree lookup from 100 reaches
        // devices added only to 101.
        Assert.Equal([printer], groups.GetDeviceIdsInGroupTree(100));
        // Paths come back keyed by group id.
        Assert.Equal("/Site/Floor", groups.GetFullGroupPathsByIds([101])[101]);

        var devices = cache.GetCacheManagerDevice();
        Assert.Equal("printer-1", devices.GetName(printer));
        Assert.True(devices.TryGetDeviceProp_Legacy(printer, "temp", out var temp));
        Assert.Equal("42", temp);
        Assert.False(devices.TryGetDeviceProp_Legacy(scanner, "temp", out _));
    }

    [Fact]
    public void A_state_update_reports_only_the_values_that_changed()
    {
        var cache = TestCache.Create();
        var device = TestCache.AddDevice(cache, 10, "printer-1", new() { ["temp"] = "42", ["mode"] = "idle" });
        var devices = cache.GetCacheManagerDevice();
        var notified = new List<(int deviceId, string propName, string newValue, int? userId)>();
        devices.OnDevicePropertyDirtyChanged += changes => notified.AddRange(changes);

        // The user id 7 given here is passed through to every change notification.
        var changed = devices.UpdateDeviceState(device, new() { ["temp"] = "43", ["mode"] = "idle" }, null, 7);

        Assert.Contains("temp", changed);
        Assert.DoesNotContain("mode", changed);
        Assert.Contains((device, "temp", "43", (int?)7), notified);
        Assert.DoesNotContain(notified, n => n.propName == "mode");
        // Sending a value equal to the stored one reports no change and raises no further
        // notification.
        var notifiedSoFar = notified.Count;
        Assert.Empty(devices.UpdateDeviceState(device, new() { ["temp"] = "43" }));
        Assert.Equal(notifiedSoFar, notified.Count);
    }

    [Fact]
    public void A_synthetic_update_with_no_firmware_flag_still_applies_the_other_values()
    {
        var cache = TestCache.Create();
        var device = TestCache.AddDevice(cache, 10, "printer-1");
        var devices = cache.GetCacheManagerDevice();

        // A null firmware flag does not stop the name from being applied, and the flag then reads
        // as false.
        devices.UpdateDeviceState(device, null, new Cache.SyntheticDTO { Name = "printer-2", NewFirmwareAvailable = null });

        Assert.Equal("printer-2", devices.GetName(device));
        Assert.False(devices.GetNewFirmwareAvailable(device));
    }

    [Fact]
    public void Deleting_a_group_moves_its_devices_and_subgroups_to_the_parent()
    {
        var cache = TestCache.Create();
        var groups = cache.GetCacheManagerDeviceGroup();
        groups.UpsertDeviceGroupInMemory(new DataStructures.ManagementServerEntities.DeviceGroup { Id = 102, GroupName = "Room", ParentId = 101 });
        var device = TestCache.AddDevice(cache, 10, "printer-1");
        groups.AddDevicesToGroup([device], 101);

        groups.DeleteGroup(101);

        // The device of the deleted group 101 now belongs only to its parent 100.
        Assert.Equal([100], groups.GetAllGroupIdsForDevice(device));
        // Subgroup 102 is reparented to 100, so its chain skips 101.
        Assert.Equal([102, 100], groups.GetAllParentGroupsIncludeSelf(102));
        Assert.Null(groups.GetGroupById(101));
    }

    [Fact]
    public void A_device_deleted_from_the_cache_leaves_every_lookup()
    {
        var cache = TestCache.Create();
        var device = TestCache.AddDevice(cache, 11, "printer-1", new() { ["temp"] = "42" });
        cache.GetCacheManagerDeviceGroup().AddDevicesToGroup([device], 101);

        cache.DeleteDevicesHard(device);

        Assert.False(cache.GetCacheManagerDevice().GetDeviceExists(device));
        // Type 11 was also listed under its supertype 10, and deletion removes it there too.
        Assert.Empty(cache.LookupDeviceIdsByType(10));
        Assert.Empty(cache.GetCacheManagerDeviceGroup().GetDeviceIdsInGroupTree(100));
        Assert.False(cache.GetCacheManagerDevice().TryGetDeviceProp_Legacy(device, "temp", out _));
    }
}
