/*
 * Strategy for a boolean filter expression. Create collects the device property ids referenced by
 * the tree's identifiers, mapping filter field names through the query builder and otherwise
 * keeping the raw name. EvaluateAsync evaluates the tree for one device and routes every
 * identifier lookup through GetMacroValueAsync. That method serves the synthetic device type name
 * and the discovery and approval dates from the device cache and the type service, and reads any
 * other name as a cached device property. A failure explanation from the evaluator is logged, a
 * null result returns the fallback string, and otherwise the boolean is returned as text.
 */
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using Serilog;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ManagementServer.Services.Database.QueryBuilders;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services.Expressions;

internal class BoolExpressionStrategy : IExpressionStrategy
{
    /// <summary>
    /// The logger is tagged with the declaring type, so its entries carry this class as their
    /// source context.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);
    
    private readonly FilterExBoolBase boolExpr;
    private readonly ICacheManagerDevice cacheManagerDevice;
    private readonly IDeviceTypesInMemoryService deviceTypesInMemoryService;
    private readonly HashSet<string> propertyIds;
    private readonly string fallbackValue;
    
    public static BoolExpressionStrategy Create(
        FilterExBoolBase boolExpr,
        ICacheManagerDevice cacheManagerDevice,
        IDeviceTypesInMemoryService deviceTypesInMemoryService,
        string fallbackValue)
    {
        var propertyIds = new HashSet<string>();
        foreach (var filterId in boolExpr.DescendantsAndSelf().OfType<FilterExIdentifier>())
        {
            // When the mapper returns null, the identifier's own name is used as the property id.
            // The set drops repeats, so an identifier used twice is listed once.
            var propertyId = DeviceDataQueryBuilder.MapFilterFieldToDeviceProperty(filterId.Name) ?? filterId.Name;
            propertyIds.Add(propertyId);
        }

        return new BoolExpressionStrategy(boolExpr, cacheManagerDevice, deviceTypesInMemoryService, propertyIds, fallbackValue);
    }
    
    private BoolExpressionStrategy(
        FilterExBoolBase boolExpr,
        ICacheManagerDevice cacheManagerDevice,
        IDeviceTypesInMemoryService deviceTypesInMemoryService,
        HashSet<string> propertyIds,
        string fallbackValue)
    {
        this.boolExpr = boolExpr;
        this.cacheManagerDevice = cacheManagerDevice;
        this.deviceTypesInMemoryService = deviceTypesInMemoryService;
        this.propertyIds = propertyIds;
        this.fallbackValue = fallbackValue;
    }

    public string Serialize()
    {
        return JsonSerializer.Serialize(this.boolExpr);
    }

    public IReadOnlyCollection<string> GetPropertyIds()
    {
        return this.propertyIds;
    }

    public async ValueTask<string> EvaluateAsync(int deviceId)
    {
        // The evaluator returns a nullable result together with an optional explanation of what
        // went wrong.
        var (result, failExplanation) = await boolExpr.EvaluateAsync(m => GetMacroValueAsync(m, deviceId));

        // The explanation is only logged. It does not by itself force the fallback; only a null
        // result does.
        if (!string.IsNullOrEmpty(failExplanation))
        {
            Log.Error("Error during bool expr evaluation: {FailExplanation}", failExplanation);
        }
        
        if (!result.HasValue)
        {
            return fallbackValue;
        }
                
        // With the invariant culture a bool prints as "True" or "False".
        return result.Value.ToString(CultureInfo.InvariantCulture);
    }
    
    /// <summary>
    /// The same mapping as in Create is applied here, so each lookup uses the property id that
    /// GetPropertyIds reports.
    /// </summary>
    private ValueTask<string> GetMacroValueAsync(string propertyId, int deviceId)
    {
        propertyId = DeviceDataQueryBuilder.MapFilterFieldToDeviceProperty(propertyId) ?? propertyId;
        
        // If the device or its type name is missing, control falls through to the ordinary
        // cached-property lookup instead of returning null.
        if (propertyId == "synthetic#device_type_name")
        {
            var device = cacheManagerDevice.GetDeviceById(deviceId);
            if (device != null)
            {
                var deviceType = deviceTypesInMemoryService.FindById(device.DeviceTypeId);
                if (deviceType?.Name != null)
                {
                    return ValueTask.FromResult<string>(deviceType.Name);
                }
            }
        }

        if (propertyId == "device_discovery_date")
        {
            var device = cacheManagerDevice.GetDeviceById(deviceId);
            if (device != null)
            {
                return ValueTask.FromResult<string>(device.DiscoverDate.ToString(CultureInfo.InvariantCulture));
            }
        }

        if (propertyId == "device_approval_date")
        {
            var device = cacheManagerDevice.GetDeviceById(deviceId);
            if (device != null)
            {
                // A device with no approval date returns null here and does not fall through to
                // the property lookup. A missing device does fall through.
                return ValueTask.FromResult<string>(device.ApprovalDate?.ToString(CultureInfo.InvariantCulture));
            }
        }
        
        // Any other name is read from the device cache. A property that is not cached gives null,
        // which the evaluator receives as a missing value.
        if (this.cacheManagerDevice.TryGetDeviceProp_Legacy(deviceId, propertyId, out var value))
        {
            return ValueTask.FromResult<string>(value);
        }

        return ValueTask.FromResult<string>(null);
    }
}
