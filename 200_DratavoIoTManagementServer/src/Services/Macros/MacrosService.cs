/*
 * Entry point for macro handling. At construction it builds one counter sync strategy, telemetry
 * hub, resolving environment and macro collection, and shares them with every probe it creates.
 * AnalyzeString builds a probe inside a telemetry scope, and ContainsMacroId scans a probe's parts
 * for an id. GetMacroPlaceholdersByDeviceTypeProperties lists the placeholders usable across a set
 * of device types. InitializeAsync and DisposeAsync forward to the counter strategy, and disposal
 * also releases the telemetry hub.
 */
using Dratavo.IoT.ManagementServer.Cache;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Services.DeviceTypes;
using Dratavo.IoT.ManagementServer.Services.Macros.MacroTypes;
using Dratavo.IoT.ManagementServer.WebEntities.DeviceViews;
using Dratavo.IoT.SemanticEngine.Parser;
using Dratavo.IoT.Telemetry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.IoT.ManagementServer.DataStructures;

namespace Dratavo.IoT.ManagementServer.Services.Macros
{
    public class MacrosService : IMacrosService, IAsyncDisposable
    {
        private MacrosCounterSyncStrategy syncStrategy;
        private MacrosCounterTeleHub teleHub;

        private AllMacrosCollection allMacros;

        private MacroResolvingEnvironment macroResolvingEnvironment;

        private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public MacrosService(
            IDeviceTypesInMemoryService deviceTypesInMemoryService,
            ICacheManagerDeviceState cacheManagerDeviceState,
            ICacheManagerDevice cacheManagerDevice,
            IMacrosDatabaseService dbService,
            ITelemetryService telemetryService,
            ISyntheticPropertyResolveService syntheticPropertyResolveService)
        {
            teleHub = telemetryService.GetTelemetryHub<MacrosCounterTeleHub>("MacrosCounter");
            syncStrategy = new MacrosCounterSyncStrategy(dbService, teleHub);

            macroResolvingEnvironment = new MacroResolvingEnvironment
            {
                CounterSyncStrategy = syncStrategy,
                DeviceTypesInMemoryService = deviceTypesInMemoryService,
                CacheManagerDeviceState = cacheManagerDeviceState,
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

        /// <summary>
        /// syncStrategy is nulled after disposal, so a later call skips it.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            if (syncStrategy != null)
            {
                await syncStrategy.DisposeAsync();
                syncStrategy = null;
            }

            teleHub?.Dispose();
        }

        public IMacroProbe AnalyzeString(string stringWithMacros)
        {
            // The telemetry scope covers only probe construction; a using block accepts a null
            // scope.
            using (teleHub?.StartMacroSearch())
            {
                return new MacroProbe(stringWithMacros, teleHub, allMacros, macroResolvingEnvironment);
            }
        }

        /// <summary>
        /// Serial-number macros are offered only if every device type has a property with
        /// SerialNumber semantic type, and property macros only for ids that all types share. Types
        /// {a, b, sn} and {b, c} give match set {b} and exclude serial-number macros. An empty
        /// dictionary leaves the match set null, so no id restriction applies.
        /// </summary>
        public List<string> GetMacroPlaceholdersByDeviceTypeProperties(Dictionary<int, IEnumerable<ProfilePropertyView>> deviceTypeProperties, IEnumerable<string> deviceTypeExcludedProperties)
        {
            var serialNumberAvailableForAll = true;

            HashSet<string> jointPropertyIds = null;

            foreach (var kvp in deviceTypeProperties)
            {
                if (kvp.Value.FirstOrDefault(x => x.SemanticType == SemanticType.SerialNumber) == null)
                {
                    serialNumberAvailableForAll = false;
                }

                var deviceTypeSpecificPropertyIds = kvp.Value.Select(x => x.Id);
                if (jointPropertyIds == null)
                {
                    jointPropertyIds = new HashSet<string>(deviceTypeSpecificPropertyIds);
                }
                else
                {
                    jointPropertyIds.IntersectWith(deviceTypeSpecificPropertyIds);
                }
            }

            var filteringContext = new MacroFilteringContext
            {
                PropertyIdsToMatch = jointPropertyIds,
                PropertyIdsToExclude = deviceTypeExcludedProperties.Distinct().ToHashSet(),
                ExcludeSerialNumberRelatedMacros = !serialNumberAvailableForAll
            };

            // Macros are tested with a null resolving context, so only filter-based checks apply;
            // generic property macros that take their id from a placeholder never qualify.
            return allMacros.KnownMacrosList
                .Where(x => x.ApplicableTo(null, filteringContext))
                .Select(x => MacroIdToPlaceholder(x.Id))
                .ToList();
        }

        /// <summary>
        /// Wraps the id in '%' characters, the form MacroUseCase strips back to the id when no
        /// default is given.
        /// </summary>
        public static string MacroIdToPlaceholder(string macroId)
        {
            return $"%{macroId}%";
        }

        /// <summary>
        /// Compares MacroId with ==, so matching is ordinal and case-sensitive; parts without a
        /// UseCase are skipped.
        /// </summary>
        public bool ContainsMacroId(string stringWithMacros, string id)
        {
            var probe = AnalyzeString(stringWithMacros);
            if (probe.HasMacros)
            {
                foreach (var part in probe.StringParts)
                {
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
