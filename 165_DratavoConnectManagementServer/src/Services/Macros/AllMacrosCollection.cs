/*
 * Registers a fixed set of named macros and looks macros up by id. If an id is not in that fixed
 * set but names a profile property known to the device-types service, it falls back to one shared
 * generic property macro. The constructor builds the list once and exposes it two ways: as a
 * dictionary keyed by macro Id for lookups, and as a read-only list in declaration order.
 * GetMacroById checks the fixed table first and then the service. It returns null for an empty id
 * or for a property the service does not know.
 */
using Dratavo.Connect.ManagementServer.DataStructures;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ManagementServer.Services.Macros.MacroTypes;

namespace Dratavo.Connect.ManagementServer.Services.Macros
{
    internal class AllMacrosCollection : IMacrosCollection
    {
        #region Private Fields
        /// <summary>
        /// Shared fallback returned for every id that resolves to a profile property. It is built
        /// once with an empty id, so the requested id is not stored on it.
        /// </summary>
        private PropertyBasedGenericMacro GenericPropertyBasedMacro;

        private IDeviceTypesInMemoryService DeviceTypesInMemoryService;
        #endregion

        #region Public Properties
        public Dictionary<string, Macro> KnownMacros { get; private set; }

        public IReadOnlyList<Macro> KnownMacrosList { get; private set; }
        #endregion

        #region Constructors
        public AllMacrosCollection(IDeviceTypesInMemoryService deviceTypesInMemoryService)
        {
            DeviceTypesInMemoryService = deviceTypesInMemoryService;
            var list = new List<Macro>
            {
                new CounterBasedMacro("AUTONUM", MacrosCounterId.DeviceNameAutoNum, MacroTypeIds.Unique),
                new DeviceIdMacro("DEVICEID", MacroTypeIds.Unique),
                new DeviceTypeMacro("DEVICETYPE", MacroTypeIds.None),
                new SerialNumberMacro("SERIAL_NUMBER"),
                new SemanticTypeBasedMacro("MANUFACTURER", Connect.SemanticEngine.Parser.DataPointSemanticType.Manufacturer, MacrosConstants.DefaultManufacturerPropertyId, MacroTypeIds.None),
                new SemanticTypeBasedMacro("MODEL", Connect.SemanticEngine.Parser.DataPointSemanticType.HardwareModel, MacrosConstants.DefaultModelPropertyId, MacroTypeIds.None),
                new PropertyBasedMacro("DEVICELABEL", "base-module#device-name", MacroTypeIds.None),
                new PropertyBasedMacro("VERSION", "base-module#version", MacroTypeIds.None),
                new PropertyBasedMacro("APIDEVICEID", "base-module#device-id", MacroTypeIds.Unique),
            };
            GenericPropertyBasedMacro = new PropertyBasedGenericMacro(string.Empty, MacroTypeIds.None);

            // ToDictionary throws ArgumentException if two macros share an Id, so adding an entry
            // that repeats an Id above makes the constructor fail.
            KnownMacros = list.ToDictionary(k => k.Id, v => v);
            KnownMacrosList = list.AsReadOnly();
        }
        #endregion

        #region Public Methods
        public Macro? GetMacroById(string macroId)
        {
            if (string.IsNullOrEmpty(macroId))
            {
                return null;
            }

            if (KnownMacros.TryGetValue(macroId, out var macro))
            {
                return macro;
            }

            // Reached only for a non-empty id missing from the fixed table. The returned container
            // serves only as an existence check.
            var propertyContainer = DeviceTypesInMemoryService.GetProfilePropertyById(macroId);

            if (propertyContainer == null)
            {
                return null;
            }

            return GenericPropertyBasedMacro;
        }
        #endregion
    }
}
