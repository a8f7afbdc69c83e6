/*
 * Macro that reads the device property which the device's type marks with a given semantic type,
 * falling back to a fixed default property id when there is no device or the device has no type.
 * Both resolution and filtering go through GetSemanticPropertyId, so the same id is used to read
 * the device cache and to test against match and exclude sets.
 */
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.SemanticEngine.Parser;

namespace Dratavo.Connect.ManagementServer.Services.Macros.MacroTypes;

public class SemanticTypeBasedMacro : Macro
{
    private DataPointSemanticType dataPointSemanticType;
    private string defaultPtopertyId;

    public SemanticTypeBasedMacro(string key, DataPointSemanticType dataPointSemanticType, string defaultPtopertyId, MacroTypeIds typeSetExtension = MacroTypeIds.None) : base(key)
    {
        this.dataPointSemanticType = dataPointSemanticType;
        this.defaultPtopertyId = defaultPtopertyId;
        // Flagged DeviceSpecial plus any extension flags, such as Unique from SerialNumberMacro.
        TypesSet = MacroTypeIds.DeviceSpecial | typeSetExtension;
    }

    public override async Task<string> ResolveValueAsync(MacroResolvingContext resolvingContext)
    {
        string propertyId = GetSemanticPropertyId(resolvingContext);
        if (string.IsNullOrEmpty(propertyId))
        {
            return null;
        }

        if (!resolvingContext.Environment.CacheManagerDevice.TryGetDeviceProp_Legacy(resolvingContext.Device.Id, propertyId, out string value))
        {
            return null;
        }

        return value;
    }

    public override bool TryGetDevicePropertyId(MacroUseCase macroUseCase, out string propertyId)
    {
        propertyId = null;
        return false;
    }

    public override bool ApplicableTo(MacroResolvingContext resolvingContext, MacroFilteringContext filteringContext)
    {
        // With a null context, as when listing placeholders, this is the default id.
        string propertyId = GetSemanticPropertyId(resolvingContext);

        if (filteringContext != null)
        {
            if (filteringContext.PropertyIdsToMatch != null)
            {
                if (!filteringContext.PropertyIdsToMatch.Contains(propertyId))
                {
                    return false;
                }
            }

            if (filteringContext.PropertyIdsToExclude != null)
            {
                if (filteringContext.PropertyIdsToExclude.Contains(propertyId))
                {
                    return false;
                }
            }
        }

        // For a specific device whose type has no property of this semantic type the macro is not
        // offered; without a device the default id stands.
        if ((resolvingContext?.Device != null) && string.IsNullOrEmpty(GetSemanticPropertyId(resolvingContext)))
        {
            return false;
        }

        return true;
    }

    private string GetSemanticPropertyId(MacroResolvingContext resolvingContext)
    {
        if ((resolvingContext?.Device == null) || !resolvingContext.Device.DeviceTypeId.HasValue)
        {
            return defaultPtopertyId;
        }

        // May give null or empty when the type has no property of this semantic type;
        // ResolveValueAsync then returns null.
        return resolvingContext.Environment.DeviceTypesInMemoryService.GetPropertyIdBySemanticType(resolvingContext.Device.DeviceTypeId.Value, dataPointSemanticType);
    }
}
