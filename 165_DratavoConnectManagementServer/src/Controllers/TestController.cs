/*
 * Test endpoints that drive the device cache manager: they add, update and delete devices through
 * ICacheManager, force a blocking sync to the database, and check device counts and the
 * consecutive sync failure counter, returning status 500 or throwing when a check fails. Every
 * endpoint first passes VerifyTestsAllowed, which reads a feature toggle through the database
 * context the constructor creates. The correctness test also compares the changed property names
 * returned by UpdateDeviceState, and the recorded update times, against expected values. KVPParser
 * is a separate helper that splits an ampersand and equals payload into a case-insensitive lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Serilog;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.DataStructures.Authentication;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services;
using Dratavo.Connect.ManagementServer.Utilities;
using NSwag.Annotations;
using Microsoft.EntityFrameworkCore;
using Dratavo.Connect.Common.Definitions;

namespace Dratavo.Connect.ManagementServer.Controllers;

/// <summary>
/// Controller for testing purposes.
/// </summary>
[ApiExplorerSettings(IgnoreApi = true)]
public class TestController : BaseApiController
{

    /// <summary>
    /// Static, so one logger tagged with this controller type is shared by all instances; the
    /// static helpers below log through it too.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Created once per controller instance by the factory. It serves both the protocol instance
    /// lookup when building fixtures and the feature toggle check in VerifyTestsAllowed.
    /// </summary>
    private ApplicationDbContext context;

    /// <summary>
    /// Initializes a new instance of the <see cref="TestController"/> class.
    /// </summary>
    public TestController(
        IMsDbContextFactory msDbContextFactory,
        IFeatureToggleService featureToggleService,
        ICacheManager cacheManger)
    {
        context = msDbContextFactory.CreateNewApplicationDbContext();
        FeatureToggleService = featureToggleService;
        CacheManager = cacheManger;
    }

    private IFeatureToggleService FeatureToggleService { get; }

    private ICacheManager CacheManager { get; }

    /// <summary>
    /// Test an almost race condition - Add and delete devices
    /// </summary>
    [Route("api/test/cache-race-add-delete")]
    [HttpGet]
    public async Task<IActionResult> TestCacheAddDelete()
    {
        // Runs before any fixture is built or cache call is made. When the toggle is off it
        // throws, so the request ends in an exception rather than a status result.
        VerifyTestsAllowed();

        const ConnectionStatusEvent connEvt = ConnectionStatusEvent.ConnectedMessage;
        var tpa = new ProtocolAdapter { Id = 1, Name = "pa1Name", InternalId = "pa1" };
        var tprotocol = new ProtocolDefinition { Id = 1, Name = "fake" };
        var tdt = new DeviceType { Name = "type1Name", Id = 1, InternalId = "type1" };
        // FirstOrDefault yields null when no protocol instance exists, and that null then flows
        // into every device and template below.
        var tpi = context.ProtocolInstances.FirstOrDefault();
        // The fixed Ids 1 to 3 on these Device objects only supply values to the templates. The
        // cache assigns the real ids, which are read back from each template's DeviceId.
        var tDevice1 = new Device { InternalId = "d1", Id = 1, DeviceTypeId = tdt.Id, ProtocolAdapter = tpa, ProtocolInstance = tpi, Protocol = tprotocol };
        var tDevice2 = new Device { InternalId = "d2", Id = 2, DeviceTypeId = tdt.Id, ProtocolAdapter = tpa, ProtocolInstance = tpi, Protocol = tprotocol };
        var tDevice3 = new Device { InternalId = "d3", Id = 3, DeviceTypeId = tdt.Id, ProtocolAdapter = tpa, ProtocolInstance = tpi, Protocol = tprotocol };
        var toCreate = new List<DeviceTemplate>
        {
            new DeviceTemplate(tDevice1.InternalId, tdt, tDevice1.ProtocolAdapter, tDevice1.Protocol, tDevice1.ProtocolInstance, string.Empty, string.Empty, false, connEvt),
            new DeviceTemplate(tDevice2.InternalId, tdt, tDevice2.ProtocolAdapter, tDevice2.Protocol, tDevice2.ProtocolInstance, string.Empty, string.Empty, false, connEvt),
            new DeviceTemplate(tDevice3.InternalId, tdt, tDevice3.ProtocolAdapter, tDevice3.Protocol, tDevice3.ProtocolInstance, string.Empty, string.Empty, false, connEvt),
        };

        // Later checks treat any nonzero SyncConsecutiveFailures as a failure, so failures left
        // over from earlier work would make this run's results meaningless.
        if (CacheManager.SyncConsecutiveFailures != 0) { throw new Exception($"CacheManager already has errors before starting"); }

        // Baseline for relative count checks. For example, 10 devices before gives an expected 13
        // after the add and 12 after one delete.
        var devCountBefore = CacheManager.GetCacheManagerDevice().GetAllDeviceIds().Count();
        Log.Information("initially {InitialCount} devices.", devCountBefore);

        // The templates are read afterwards. A DeviceId still 0 on any of them is taken to mean
        // that device was not created.
        CacheManager.AddDevicesByTemplates(toCreate);

        foreach (var tempRes in toCreate)
        {
            if (tempRes.DeviceId == 0)
            {
                return StatusCode(500, "test failed, adding 3 new devices");
            }
        }

        if (CacheManager.GetCacheManagerDevice().GetAllDeviceIds().Count() != devCountBefore + 3)
        {
            return StatusCode(500, "test failed, should be 3 new devices");
        }

        // Picks the first created device. Its id comes from the cache, not the fixed Id 1 on
        // tDevice1.
        var deviceToDelete = toCreate[0].DeviceId;

        Log.Information("Added some devices. Will delete id {DeviceToDelete} ...", deviceToDelete);

        // Counts are checked straight after this call, before any database sync, so the delete
        // must already show in the cache's device list.
        CacheManager.DeleteDevicesHard(new[] { deviceToDelete });

        if (CacheManager.GetCacheManagerDevice().GetAllDeviceIds().Count() != devCountBefore + 2)
        {
            return StatusCode(500, "test failed, should be 2 new devices");
        }

        // Only after this forced sync do the add and delete reach the database. A failure there
        // shows up as a nonzero counter and throws.
        await VerifySyncNoErrorsAsync("Cache errors occurred.");

        // Removes the two remaining devices this test created, using the ids the cache assigned.
        CacheManager.DeleteDevicesHard(new[] { toCreate[1].DeviceId });
        // Each remaining device is removed in its own call, and a final sync confirms the cleanup
        // was written without failures.
        CacheManager.DeleteDevicesHard(new[] { toCreate[2].DeviceId });
        await VerifySyncNoErrorsAsync("Cache errors occurred on cleanup");


        return Ok("passed.");
    }

    /// <summary>
    /// Test an almost race condition - Add, modify and delete devices
    /// </summary>
    [Route("api/test/cache-race-add-modify-delete")]
    [HttpGet]
    public async Task<IActionResult> TestCacheAddModifyDelete()
    {

        // Same guard and fixture setup as the add and delete test; only the step between add and
        // delete differs.
        VerifyTestsAllowed();

        const ConnectionStatusEvent connEvt = ConnectionStatusEvent.ConnectedMessage;
        var tpa = new ProtocolAdapter { Id = 1, Name = "pa1Name", InternalId = "pa1" };
        var tprotocol = new ProtocolDefinition { Id = 1, Name = "fake" };
        var tdt = new DeviceType { Name = "type1Name", Id = 1, InternalId = "type1" };
        var tpi = context.ProtocolInstances.FirstOrDefault();
        var tDevice1 = new Device { InternalId = "d1", Id = 1, DeviceTypeId = tdt.Id, ProtocolAdapter = tpa, ProtocolInstance = tpi, Protocol = tprotocol };
        var tDevice2 = new Device { InternalId = "d2", Id = 2, DeviceTypeId = tdt.Id, ProtocolAdapter = tpa, ProtocolInstance = tpi, Protocol = tprotocol };
        var tDevice3 = new Device { InternalId = "d3", Id = 3, DeviceTypeId = tdt.Id, ProtocolAdapter = tpa, ProtocolInstance = tpi, Protocol = tprotocol };
        var toCreate = new List<DeviceTemplate>
        {
            new DeviceTemplate(tDevice1.InternalId, tdt, tDevice1.ProtocolAdapter, tDevice1.Protocol, tDevice1.ProtocolInstance, string.Empty, string.Empty, false, connEvt),
            new DeviceTemplate(tDevice2.InternalId, tdt, tDevice2.ProtocolAdapter, tDevice2.Protocol, tDevice2.ProtocolInstance, string.Empty, string.Empty, false, connEvt),
            new DeviceTemplate(tDevice3.InternalId, tdt, tDevice3.ProtocolAdapter, tDevice3.Protocol, tDevice3.ProtocolInstance, string.Empty, string.Empty, false, connEvt),
        };

        // Same precondition as in the add and delete test.
        if (CacheManager.SyncConsecutiveFailures != 0) { throw new Exception($"CacheManager already has errors before starting"); }

        var devCountBefore = CacheManager.GetCacheManagerDevice().GetAllDeviceIds().Count();
        Log.Information("initially {InitialCount} devices.", devCountBefore);

        CacheManager.AddDevicesByTemplates(toCreate);

        foreach (var tempRes in toCreate)
        {
            if (tempRes.DeviceId == 0)
            {
                return StatusCode(500, "test failed, adding 3 new devices");
            }
        }

        if (CacheManager.GetCacheManagerDevice().GetAllDeviceIds().Count() != devCountBefore + 3)
        {
            return StatusCode(500, "test failed, should be 3 new devices");
        }

        // Both names hold the same id, so the device that was just modified is the one deleted
        // before the next sync. This exercises a pending update followed by a delete.
        var deviceToModify = toCreate[0].DeviceId;
        var deviceToDelete = toCreate[0].DeviceId;
        // Sets the state property "a" and the synthetic LastConnectionCheckTime in one call, so
        // the cache holds both kinds of change for this device before the delete.
        CacheManager.GetCacheManagerDevice().UpdateDeviceState(
            deviceToModify,
            new()
            {
                {"a", "b" }
            },
            new Cache.SyntheticDTO { LastConnectionCheckTime = DateTimeOffset.UtcNow });

        Log.Information("Added and modified some devices. Will delete id {DeviceToDelete} ...", deviceToDelete);

        CacheManager.DeleteDevicesHard(new[] { deviceToDelete });

        // A device that was modified and then deleted must still drop the count by exactly one,
        // e.g. 13 to 12.
        if (CacheManager.GetCacheManagerDevice().GetAllDeviceIds().Count() != devCountBefore + 2)
        {
            return StatusCode(500, "test failed, should be 2 new devices");
        }

        await VerifySyncNoErrorsAsync("Cache errors occurred.");

        // Cleanup uses the assigned ids, as in the add and delete test.
        CacheManager.DeleteDevicesHard(new[] { toCreate[1].DeviceId });
        CacheManager.DeleteDevicesHard(new[] { toCreate[2].DeviceId });
        await VerifySyncNoErrorsAsync("Cache errors occurred on cleanup");


        return Ok("passed.");
    }

    /// <summary>
    /// Test Nulls - Add, modify (making nulls) devices
    /// </summary>
    [Route("api/test/cache-nulls")]
    [HttpGet]
    public async Task<IActionResult> TestCacheNull()
    {
        // One device is enough here, since the test is about how null property values are stored,
        // not about counts.
        VerifyTestsAllowed();

        const ConnectionStatusEvent connEvt = ConnectionStatusEvent.ConnectedMessage;
        var tpa = new ProtocolAdapter { Id = 1, Name = "pa1Name", InternalId = "pa1" };
        var tprotocol = new ProtocolDefinition { Id = 1, Name = "fake" };
        var tdt = new DeviceType { Name = "type1Name", Id = 1, InternalId = "type1" };
        var tpi = context.ProtocolInstances.FirstOrDefault();
        var tDevice1 = new Device { InternalId = "d1", Id = 1, DeviceTypeId = tdt.Id, ProtocolAdapter = tpa, ProtocolInstance = tpi, Protocol = tprotocol };
        var toCreate = new List<DeviceTemplate>
        {
            new DeviceTemplate(tDevice1.InternalId, tdt, tDevice1.ProtocolAdapter, tDevice1.Protocol, tDevice1.ProtocolInstance, string.Empty, string.Empty, false, connEvt),
        };

        if (CacheManager.SyncConsecutiveFailures != 0) { throw new Exception($"CacheManager already has errors before starting"); }

        var devCountBefore = CacheManager.GetCacheManagerDevice().GetAllDeviceIds().Count();
        Log.Information("initially {InitialCount} devices.", devCountBefore);

        CacheManager.AddDevicesByTemplates(toCreate);

        foreach (var tempRes in toCreate)
        {
            if (tempRes.DeviceId == 0)
            {
                return StatusCode(500, "test failed, adding 1 new devices");
            }
        }

        if (CacheManager.GetCacheManagerDevice().GetAllDeviceIds().Count() != devCountBefore + 1)
        {
            return StatusCode(500, "test failed, should be 1 new devices");
        }

        var deviceToModify = toCreate[0].DeviceId;

        // Adds a property that did not exist before, with a null value, and passes null for the
        // synthetic part. The sync right after shows whether such a value can be written.
        CacheManager.GetCacheManagerDevice().UpdateDeviceState(
            deviceToModify,
            new()
            {
                {"newPropNull", null }
            },
            null);

        await VerifySyncNoErrorsAsync("Cache errors occurred adding new null property");

        // The returned copy is not used, so this only needs to succeed for the device with its
        // null property.
        CacheManager.GetCacheManagerDevice().GetDeviceStateCopy(deviceToModify);

        // Adds a second property with a real value, so the next step can turn an existing non-null
        // value into null.
        CacheManager.GetCacheManagerDevice().UpdateDeviceState(
            deviceToModify,
            new()
            {
                {"newPropNotNull", "hello" }
            },
            null);

        await VerifySyncNoErrorsAsync("Cache errors occurred adding new property");

        // Sets the existing property back to null, the third null case after adding a new null
        // property.
        CacheManager.GetCacheManagerDevice().UpdateDeviceState(
            deviceToModify,
            new()
            {
                {"newPropNotNull", null }
            },
            null);

        await VerifySyncNoErrorsAsync("Cache errors occurred updating existing property to null");



        // Removes the single test device; the following sync checks that the hard delete is
        // written cleanly.
        CacheManager.DeleteDevicesHard(new[] { deviceToModify });
        await VerifySyncNoErrorsAsync("Cache errors occurred on cleanup");

        return Ok("passed.");
    }

    /// <summary>
    /// Holds the device cache for the correctness test. It is passed by ref to GetUpdateTimes, so
    /// the helper works on the caller's struct, not a copy.
    /// </summary>
    private struct CacheTestContext {
        public ICacheManagerDevice cacheManagerDevice;
    }

    /// <summary>
    /// Test Cache Correctness
    /// </summary>
    [Route("api/test/cache-correctness")]
    [HttpGet]
    public async Task<IActionResult> TestCacheCorrect()
    {
        VerifyTestsAllowed();

        var testContext = new CacheTestContext();

        testContext.cacheManagerDevice = CacheManager.GetCacheManagerDevice();

        if (CacheManager.SyncConsecutiveFailures != 0) { throw new Exception($"CacheManager already has errors before starting"); }

        // Materialized once so the count and First below read the same snapshot of ids.
        var devCountBefore = CacheManager.GetCacheManagerDevice().GetAllDeviceIds().ToList();
        Log.Information("initially {InitialCount} devices.", devCountBefore.Count);

        // This test creates no device of its own. It changes state on the first existing device,
        // so it needs at least one.
        if (devCountBefore.Count < 1) { throw new Exception($"Need at least 1 device"); }

        var deviceId = devCountBefore.First();

        Log.Information("working with deivce id {Id}", deviceId);

        // Sets the connection status to Connected first. Update 5 later switches to Connecting, so
        // that step is a real change and should report the connection keys.
        testContext.cacheManagerDevice.UpdateDeviceState(
            deviceId,
            null,
            new()
            {
                ConnectionStatus = DataStructures.SystemComponentEntities.ConnectionStatus.Connected,
            });

        Log.Debug("update 2");
        var start2 = DateTimeOffset.UtcNow;
        // A fresh GUID suffix makes the property name new on every run, so update 2 always adds a
        // property instead of updating one.
        var newPropId = "newPropId" + Guid.NewGuid().ToString();
        var propsChanged2 = testContext.cacheManagerDevice.UpdateDeviceState(
            deviceId,
            new()
            {
                {newPropId, null } // a new prop (doesnt exist yet)
            }, null);
        await VerifySyncNoErrorsAsync("Cache errors occurred adding new null property");
        var (dSynth2, dDevice2) = GetUpdateTimes(deviceId, ref testContext);
        VerifyUpdateTimes(dSynth2, dDevice2, start2);
        // Adding a property whose value is null still counts as a change. Expected changed keys
        // are exactly synthetic#last_update and the new property.
        VerifyChangedProperties(propsChanged2, new[] { "synthetic#last_update", newPropId });

        Log.Debug("update 3");
        var start3 = DateTimeOffset.UtcNow;
        var propsChanged3 = testContext.cacheManagerDevice.UpdateDeviceState(
            deviceId,
            null,
            new()
            {
                Description = "a new description " + Guid.NewGuid().ToString()
            });
        await VerifySyncNoErrorsAsync("Cache errors occurred updating description property");
        var (dSynth3, dDevice3) = GetUpdateTimes(deviceId, ref testContext);
        VerifyUpdateTimes(dSynth3, dDevice3, start3);
        // Only a description change is made here, and only synthetic#last_update is expected back,
        // so the description does not show up by name among the changed properties.
        VerifyChangedProperties(propsChanged3, new[] { "synthetic#last_update" });

        Log.Debug("update 4");
        var start4 = DateTimeOffset.UtcNow;
        var propsChanged4 = testContext.cacheManagerDevice.UpdateDeviceState(
            deviceId,
            new()
            {
                {newPropId, "a new value " + Guid.NewGuid().ToString() }
            },
            new()
            {
                Description = "a new description " + Guid.NewGuid().ToString()
            });
        await VerifySyncNoErrorsAsync($"Cache errors occurred updating description and {newPropId} property");
        var (dSynth4, dDevice4) = GetUpdateTimes(deviceId, ref testContext);
        VerifyUpdateTimes(dSynth4, dDevice4, start4);
        // Both a property value and the description change, yet only the property and
        // synthetic#last_update are expected.
        VerifyChangedProperties(propsChanged4, new[] { "synthetic#last_update", newPropId });

        Log.Debug("update 5");
        var start5 = DateTimeOffset.UtcNow;
        var propsChanged5 = testContext.cacheManagerDevice.UpdateDeviceState(
            deviceId,
            null,
            new()
            {
                ConnectionStatus = DataStructures.SystemComponentEntities.ConnectionStatus.Connecting
            });
        await VerifySyncNoErrorsAsync("Cache errors occurred updating connection status property");
        var (dSynth5, dDevice5) = GetUpdateTimes(deviceId, ref testContext);
        VerifyUpdateTimes(dSynth5, dDevice5, start5);
        // A connection status change is expected to report three synthetic keys: last update,
        // connection status and last connection update time.
        VerifyChangedProperties(propsChanged5, new[] { "synthetic#last_update", "synthetic#connection_status", "synthetic#last_connection_update_time" });

        return Ok("passed.");
    }

    /// <summary>
    /// Checks set equality in both directions and logs each mismatch before throwing once. For
    /// example, hash {a, b} against keys {a, c} logs missing c and extra b, then throws.
    /// </summary>
    internal static void VerifyChangedProperties(HashSet<string> hash, params string[] keys)
    {
        bool hadError = false;
        foreach (var k in keys)
        {
            if (!hash.Contains(k))
            {
                Log.Warning("missing changed property " + k);
                hadError = true;
            }
        }

        foreach (var hh in hash)
        {
            if (!keys.Contains(hh))
            {
                Log.Warning("extra changed property " + hh);
                hadError = true;
            }
        }

        if (hadError)
        {
            throw new Exception("actual changed properties did not match expected");
        }
    }

    /// <summary>
    /// Used after each change so that a failure is pinned to the step that caused it. It waits for
    /// the blocking sync, then treats any nonzero failure counter as an error.
    /// </summary>
    async Task VerifySyncNoErrorsAsync(string errorMsg)
    {
        Log.Information("Cache Sync...");
        await CacheManager.SyncToDBNowBlockingAsync();
        if (CacheManager.SyncConsecutiveFailures != 0) { throw new Exception(errorMsg); }
    }

    void VerifyTestsAllowed()
    {
        // Called with the controller's own context and the toggle for this controller; the third
        // argument is passed as it stands.
        if (!FeatureToggleService.TestFeatureEnabled(context, FeatureToggleEnum.TestController, 500))
        {
            throw new Exception($"test controller feature '{FeatureToggleEnum.TestController}' not enabled");
        }
    }

    /// <summary>
    /// Reads synthetic#last_update as a string through the legacy accessor and parses it. It throws
    /// if the property is missing, and the parse and the null-forgiving .Value also throw when
    /// there is no usable value.
    /// </summary>
    static (DateTimeOffset, DateTimeOffset) GetUpdateTimes(int deviceId, ref CacheTestContext a)
    {
        var got1 = a.cacheManagerDevice.TryGetDeviceProp_Legacy(deviceId, "synthetic#last_update", out var got1Prop);
        if (!got1) { throw new Exception($"could not get synthetic#last_update"); }

        var dSynth = DateTimeOffset.Parse(got1Prop!);
        var dDevice = a.cacheManagerDevice.GetLastStateUpdateTime(deviceId)!.Value;

        return (dSynth, dDevice);
    }

    /// <summary>
    /// Passes only when the two times are strictly less than 1000 ms apart and the device time is
    /// not earlier than laterThan. For example, 00.200 and 00.900 differ by 700 ms and pass the
    /// first check, but fail the second if laterThan is 01.000.
    /// </summary>
    internal static void VerifyUpdateTimes(DateTimeOffset dSynth, DateTimeOffset dDevice, DateTimeOffset laterThan)
    {
        bool hadError = false;
        if (!(Math.Abs((dSynth - dDevice).TotalMilliseconds) < 1000))
        {
            Log.Warning($"dates differ. dSynth: {dSynth.ToString("o")}  dDevice: {dDevice.ToString("o")} ");
            hadError = true;
        }

        if (dDevice < laterThan)
        {
            Log.Warning($"device date too old: {dDevice.ToString("o")} should be >= {laterThan.ToString("o")} ");
            hadError = true;
        }

        if (hadError) { throw new Exception("dates mismatch"); }
    }
}

/// <summary>
/// Parses payloads shaped like "k1=v1&amp;k2=v2" into a lookup that ignores key case.
/// </summary>
internal class KVPParser
{
    /// <summary>
    /// Case-insensitive, so "Key" and "key" refer to the same entry.
    /// </summary>
    Dictionary<string, string> lookup = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    public KVPParser(string payload)
    {
        // Each part between '&' is split on '='. For "a=1&b=2=3" the keys are a and b with values
        // 1 and 2, since only the first two pieces are used. A part with no '=', as in an empty
        // payload, has no second piece, and indexing it throws IndexOutOfRangeException.
        var kvpPairs = payload.Split('&');
        foreach (var keyValue in kvpPairs)
        {
            var pairSplit = keyValue.Split('=');
            // Plain indexer assignment, so with a repeated key the last value wins.
            lookup[pairSplit[0]] = pairSplit[1];
        }
    }

    /// <summary>
    /// Returns null for an unknown key instead of throwing; keys match in any case.
    /// </summary>
    public string? Get(string key)
    {
        if (lookup.ContainsKey(key))
        {
            return lookup[key];
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Adds the key or overwrites its value, matching case-insensitively.
    /// </summary>
    public void Set(string key, string value)
    {
        lookup[key] = value;
    }

}
