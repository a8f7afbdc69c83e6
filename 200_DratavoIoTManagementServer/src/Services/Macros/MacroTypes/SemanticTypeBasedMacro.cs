/*
 * Macro that finds a device property by semantic type through the device's type and reads its
 * cached value. Without a device type id it falls back to a fixed default property id.
 * ApplicableTo also uses that default id for filtering when no resolving context is given.
 */
using Dratavo.IoT.SemanticEngine.Parser;
using System.Threading.Tasks;

namespace Dratavo.IoT.ManagementServer.Services.Macros.MacroTypes
{
    public class SemanticTypeBasedMacro : Macro
    {
        private DataPointSemanticType dataPointSemanticType;
        private string defaultPtopertyId;

        public SemanticTypeBasedMacro(string key, DataPointSemanticType dataPointSemanticType, string defaultPtopertyId, MacroTypeIds typeSetExtension = MacroTypeIds.None)
            : base(key)
        {
            this.dataPointSemanticType = dataPointSemanticType;
            this.defaultPtopertyId = defaultPtopertyId;
            TypesSet = MacroTypeIds.DeviceSpecial | typeSetExtension;
        }

        /// <summary>
        /// Reads only the cached device state, not synthetic properties, and returns null when no
        /// id is found or no value is cached.
        /// </summary>
        public override async Task<string> ResolveValueAsync(MacroResolvingContext resolvingContext)
        {
            string propertyId = GetSemanticPropertyId(resolvingContext);
            if (string.IsNullOrEmpty(propertyId))
            {
                return null;
            }

            if (resolvingContext.Environment.CacheManagerDeviceState.TryGetDeviceProp(resolvingContext.Device.Id, propertyId, out string result))
            {
                return result;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Filtering uses the derived property id. With no context, as in MacrosService, the
        /// default id must be in any given match set and not excluded. A SerialNumberMacro listing
        /// therefore needs "GenericDeviceState#serial-number" among the shared property ids.
        /// </summary>
        public override bool ApplicableTo(MacroResolvingContext resolvingContext, MacroFilteringContext filteringContext)
        {
            var semanticPropertyId = GetSemanticPropertyId(resolvingContext);

            if (filteringContext != null)
            {
                if (filteringContext.PropertyIdsToMatch != null && !filteringContext.PropertyIdsToMatch.Contains(semanticPropertyId))
                {
                    return false;
                }

                if (filteringContext.PropertyIdsToExclude != null && filteringContext.PropertyIdsToExclude.Contains(semanticPropertyId))
                {
                    return false;
                }
            }

            // For a device whose type id is set but whose type has no property of this semantic
            // type, the id is empty and the macro does not apply.
            if (resolvingContext?.Device != null)
            {
                if (string.IsNullOrEmpty(GetSemanticPropertyId(resolvingContext)))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the default id when the context, the device or its DeviceTypeId is null.
        /// </summary>
        private string GetSemanticPropertyId(MacroResolvingContext resolvingContext)
        {
            if (resolvingContext?.Device?.DeviceTypeId == null)
            {
                return defaultPtopertyId;
            }

            return resolvingContext.Environment.DeviceTypesInMemoryService.GetPropertyIdBySemanticType(resolvingContext.Device.DeviceTypeId.Value, dataPointSemanticType);
        }
    }
}
