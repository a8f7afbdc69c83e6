/*
 * Wires the macro machinery together and answers questions about templates. The constructor builds
 * a counter sync strategy over the database service and a telemetry hub, bundles it with the
 * device type, cache and synthetic property services into one resolving environment shared by
 * every probe, and creates the collection of all known macros. InitializeAsync and DisposeAsync
 * only drive the sync strategy and hub. AnalyzeString turns a string into a probe, ContainsMacroId
 * scans such a probe, and GetMacroPlaceholdersByDeviceTypeProperties lists the placeholders that
 * fit every given device type.
 */
using Serilog;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ManagementServer.Services.Macros.MacroTypes;
using Dratavo.Connect.ManagementServer.WebEntities.DeviceViews;
using System.Threading.Tasks;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.Telemetry;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.Connect.ManagementServer.Services.Macros
{
    public class MacrosService : IMacrosService, IAsyncDisposable
    {
        /// <summary>
        /// The same logger is handed to macros through the environment, so their messages carry
        /// this class as context.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        private MacrosCounterSyncStrategy syncStrategy;
        private MacrosCounterTeleHub teleHub;

        private AllMacrosCollection allMacros;
        private MacroResolvingEnvironment macroResolvingEnvironment;

        public MacrosService(
            IDeviceTypesInMemoryService deviceTypesInMemoryService,
            ICacheManagerDevice cacheManagerDevice,
            IMacrosDatabaseService dbService,
            ITelemetryService telemetryService,
            ISyntheticPropertyResolveService syntheticPropertyResolveService)
        {
            teleHub = telemetryService.GetTelemetryHub<MacrosCounterTeleHub>("MacrosCounter");
            syncStrategy = new MacrosCounterSyncStrategy(dbService, teleHub);

            macroResolvingEnvironment = new MacroResolvingEnvironment()
            {
                CounterSyncStrategy = syncStrategy,
                DeviceTypesInMemoryService = deviceTypesInMemoryService,
                CacheManagerDevice = cacheManagerDevice,
                SyntheticPropertyResolveService = syntheticPropertyResolveService,
                Log = Log
            };

            allMacros = new AllMacrosCollection(deviceTypesInMemoryService);
        }

        public async Task InitializeAsync()
        {
            await syncStrategy.InitializeAsync();
        }

        public async ValueTask DisposeAsync()
        {
            // Nulling the strategy after disposal keeps a second DisposeAsync from disposing it
            // again.
            if (syncStrategy != null)
            {
				await syncStrategy.DisposeAsync();
				syncStrategy = null;

			}

            teleHub?.Dispose();
        }

        public IMacroProbe AnalyzeString(string stringWithMacros)
        {
            // The telemetry activity covers only building the probe; a null hub gives a null
            // activity, which using accepts.
            using (var probingActivity = teleHub?.StartMacroSearch())
            {
                return new MacroProbe(stringWithMacros, teleHub, allMacros, macroResolvingEnvironment);
            }
        }

        public List<string> GetMacroPlaceholdersByDeviceTypeProperties(Dictionary<int, IEnumerable<ProfilePropertyView>> deviceTypeProperties, IEnumerable<string> deviceTypeExcludedProperties)
        {
            // Starts true and stays true for an empty dictionary, where the match set also stays
            // null and so restricts nothing.
            bool hasSerialNumberPropertyForAllDeviceTypes = true;
            HashSet<string> devicePropertyIdsToMatch = null;
            foreach (var entry in deviceTypeProperties)
            {
                if (entry.Value.FirstOrDefault(x => x.SemanticType == SemanticType.serialnumber) == null)
                {
                    hasSerialNumberPropertyForAllDeviceTypes = false;
                }

                // Worked example: types with property ids {a, b, sn} and {b, c}, where sn has the
                // serial-number semantic type, leave the match set {b}, and because the second
                // type has no serial-number property, serial number macros are excluded.
                var propertyIdsOfType = entry.Value.Select(x => x.Id);
                if (devicePropertyIdsToMatch == null)
                {
                    devicePropertyIdsToMatch = new HashSet<string>(propertyIdsOfType);
                }
                else
                {
                    devicePropertyIdsToMatch.IntersectWith(propertyIdsOfType);
                }
            }

            MacroFilteringContext filteringContext = new MacroFilteringContext
            {
                PropertyIdsToMatch = devicePropertyIdsToMatch,
                PropertyIdsToExclude = deviceTypeExcludedProperties.Distinct().ToHashSet(),
                ExcludeSerialNumberRelatedMacros = !hasSerialNumberPropertyForAllDeviceTypes
            };

            // A null resolving context means filtering only, with no device lookups; property
            // macros that take their id from a placeholder are dropped here.
            return allMacros.KnownMacrosList.Where(x => x.ApplicableTo(null, filteringContext)).Select(x => MacroIdToPlaceholder(x.Id)).ToList();
        }

        public static string MacroIdToPlaceholder(string macroId)
        {
            return $"%{macroId}%";
        }

        public bool ContainsMacroId(string stringWithMacros, string id)
        {
            IMacroProbe probe = AnalyzeString(stringWithMacros);
            if (probe.HasMacros)
            {
                foreach (IStringPart part in probe.StringParts)
                {
                    // Plain == on strings is ordinal and case-sensitive.
                    if (part.UseCase?.MacroId == id)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
