/*
 * Keeps a fixed registry of named macros and finds a macro by its id. The constructor builds the
 * list once and indexes it by each macro's Id. A lookup checks that index first. If the id is not
 * registered, it asks the device-type service whether the id is a profile property, and if so it
 * returns one shared generic property macro. Null, empty or unmatched ids give null.
 */
using Dratavo.IoT.ManagementServer.DataStructures;
using Dratavo.IoT.ManagementServer.Services.DeviceTypes;
using Dratavo.IoT.ManagementServer.Services.Macros.MacroTypes;
using Dratavo.IoT.SemanticEngine.Parser;

namespace Dratavo.IoT.ManagementServer.Services.Macros
{
    /// <summary>
    /// All supported, officially registered macros.
    /// Note there is an omnipotent macro for device property-based macros. These macros address
    /// raw device properties.
    /// </summary>
    internal class AllMacrosCollection : IMacrosCollection
    {
        public Dictionary<string, Macro> KnownMacros { get; private set; }
        public IReadOnlyList<Macro> KnownMacrosList { get; private set; }

        public AllMacrosCollection(IDeviceTypesInMemoryService deviceTypesInMemoryService)
        {
            DeviceTypesInMemoryService = deviceTypesInMemoryService;
            // If two entries have the same Id, ToDictionary below throws, and the collection
            // cannot be constructed.
            var allKnownMacros = new List<Macro>
            {
                new CounterBasedMacro("AUTONUM", MacrosCounterId.AutoNum, MacroTypeIds.Unique),
                new DeviceIdMacro("DEVICEID", MacroTypeIds.Unique),
                new DeviceTypeMacro("DEVICETYPE", MacroTypeIds.None),
                new SerialNumberMacro("SERIAL_NUMBER"),
                new SemanticTypeBasedMacro("MANUFACTURER", DataPointSemanticType.Manufacturer, MacrosConstants.DefaultManufacturerPropertyId, MacroTypeIds.None),
                new SemanticTypeBasedMacro("MODEL", DataPointSemanticType.ModelId, MacrosConstants.DefaultModelPropertyId, MacroTypeIds.None),
                new PropertyBasedMacro("DEVICELABEL", "base-module#device-name", MacroTypeIds.None),
                new PropertyBasedMacro("VERSION", "base-module#version", MacroTypeIds.None),
                new PropertyBasedMacro("APIDEVICEID", "base-module#device-id", MacroTypeIds.Unique),
            };

            // One instance serves every property id that matches, so the returned object alone
            // does not tell which property was found.
            GenericPropertyBasedMacro = new PropertyBasedGenericMacro("", MacroTypeIds.None);
            KnownMacros = allKnownMacros.ToDictionary(k => k.Id, v => v);
            KnownMacrosList = allKnownMacros.AsReadOnly();
        }

        public Macro GetMacroById(string macroId)
        {
            if (string.IsNullOrEmpty(macroId))
                return null;

            // Registered names are checked before profile properties, so a property whose id
            // equals a macro name is never reached through the generic macro.
            if (KnownMacros.TryGetValue(macroId, out var macro))
                return macro;

            // Any id found as a profile property counts as a macro; the property value itself is
            // only used as an existence check here.
            var property = DeviceTypesInMemoryService.GetProfilePropertyById(macroId);
            if (property == null)
                return null;

            return GenericPropertyBasedMacro;
        }

        private PropertyBasedGenericMacro GenericPropertyBasedMacro;
        private IDeviceTypesInMemoryService DeviceTypesInMemoryService;
    }
}
