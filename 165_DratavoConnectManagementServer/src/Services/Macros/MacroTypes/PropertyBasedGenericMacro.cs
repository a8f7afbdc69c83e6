/*
 * Macro that reads a device property whose id is taken from the placeholder itself, so one
 * instance serves any property written as a macro id. Resolution first asks the synthetic property
 * service and then the device cache; filtering checks the id against match and exclude sets and,
 * for a specific device, whether the cache holds it. GetPropertyId is the single hook subclasses
 * override to fix the id.
 */
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.Services.Macros.MacroTypes;

public class PropertyBasedGenericMacro : Macro
{
    public PropertyBasedGenericMacro(string key = "", MacroTypeIds typeSetExtension = MacroTypeIds.None) : base(key) 
    {
        TypesSet = MacroTypeIds.DeviceProperty | typeSetExtension;
    }

    public override async Task<string> ResolveValueAsync(MacroResolvingContext resolvingContext)
    {
        // Depends on the template having set UseCase on the context; without it there is no id and
        // the result is null.
        string propertyId = GetPropertyId(resolvingContext?.UseCase);
        if (string.IsNullOrEmpty(propertyId))
        {
            return null;
        }

        // A synthetic property value wins over any cached value for the same id.
        if (resolvingContext.Environment.SyntheticPropertyResolveService.TryResolveSyntheticProperty(propertyId, resolvingContext.Device.Id, out string value))
        {
            return value;
        }

        if (!resolvingContext.Environment.CacheManagerDevice.TryGetDeviceProp_Legacy(resolvingContext.Device.Id, propertyId, out value))
        {
            return null;
        }

        return value;
    }

    public override bool TryGetDevicePropertyId(MacroUseCase macroUseCase, out string propertyId)
    {
        propertyId = GetPropertyId(macroUseCase);
        return true;
    }

    public override bool ApplicableTo(MacroResolvingContext resolvingContext, MacroFilteringContext filteringContext)
    {
        // With a null resolving context, as in placeholder listing, this instance has no id and is
        // never offered; subclasses that fix the id pass this check.
        string propertyId = GetPropertyId(resolvingContext?.UseCase);
        if (string.IsNullOrEmpty(propertyId))
        {
            return false;
        }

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

        if (resolvingContext != null)
        {
            // The cache is looked up with the derived property id, as in ResolveValueAsync.
            if (!resolvingContext.Environment.CacheManagerDevice.TryGetDeviceProp_Legacy(resolvingContext.Device.Id, propertyId, out _))
            {
                // This makes sense only when we are resolving for a particular device: there is no such thing
                // as a test for device "of type Type1" or other
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// The base version echoes MacroUseCase.MacroId.
    /// </summary>
    protected virtual string GetPropertyId(MacroUseCase macroUseCase) 
    { 
        return macroUseCase?.MacroId;
    }
}
