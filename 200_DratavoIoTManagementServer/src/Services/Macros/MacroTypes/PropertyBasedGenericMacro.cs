/*
 * Macro that reads a device property value. The property id comes from the placeholder being
 * resolved unless a subclass supplies a fixed one. Resolution tries the synthetic property service
 * first and then the cached device state. ApplicableTo applies the filter's match and exclude sets
 * and, for a specific device, requires a cached value.
 */
using System.Threading.Tasks;

namespace Dratavo.IoT.ManagementServer.Services.Macros.MacroTypes
{
    public class PropertyBasedGenericMacro : Macro
    {
        public PropertyBasedGenericMacro(string key = "", MacroTypeIds typeSetExtension = MacroTypeIds.None)
            : base(key)
        {
            TypesSet = MacroTypeIds.DeviceProperty | typeSetExtension;
        }

        /// <summary>
        /// A null result lets the template substitute the default value or keep the placeholder
        /// text.
        /// </summary>
        public override async Task<string> ResolveValueAsync(MacroResolvingContext resolvingContext)
        {
            string macroId = GetPropertyId(resolvingContext);
            if (string.IsNullOrEmpty(macroId))
            {
                return null;
            }

            // Synthetic properties take precedence, so the cache is consulted only when no
            // synthetic value resolves for this id and device.
            if (resolvingContext.Environment.SyntheticPropertyResolveService.TryResolveSyntheticProperty(macroId, resolvingContext.Device.Id, out string resolvedValue))
            {
                return resolvedValue;
            }

            if (resolvingContext.Environment.CacheManagerDeviceState.TryGetDeviceProp(resolvingContext.Device.Id, macroId, out string result))
            {
                return result;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// With a null resolving context, as MacrosService passes, the base id is null and the
        /// macro never applies; PropertyBasedMacro avoids this through its fixed id.
        /// </summary>
        public override bool ApplicableTo(MacroResolvingContext resolvingContext, MacroFilteringContext filteringContext)
        {
            var propertyId = GetPropertyId(resolvingContext);
            if (string.IsNullOrEmpty(propertyId))
            {
                return false;
            }

            // The match set admits only listed ids, and the exclude set then removes ids even if
            // they matched.
            if (filteringContext != null)
            {
                if (filteringContext.PropertyIdsToMatch != null && !filteringContext.PropertyIdsToMatch.Contains(propertyId))
                {
                    return false;
                }

                if (filteringContext.PropertyIdsToExclude != null && filteringContext.PropertyIdsToExclude.Contains(propertyId))
                {
                    return false;
                }
            }

            // For a specific device the macro applies only if the cached state holds a value under
            // the derived property id, as in ResolveValueAsync.
            if (resolvingContext != null)
            {
                if (!resolvingContext.Environment.CacheManagerDeviceState.TryGetDeviceProp(resolvingContext.Device.Id, propertyId, out string value))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns null when there is no context or UseCase; ResolveMacrosAsync sets UseCase before
        /// each resolve.
        /// </summary>
        protected virtual string GetPropertyId(MacroResolvingContext resolvingContext)
        {
            return resolvingContext?.UseCase?.MacroId;
        }
    }
}
