/*
 * Bundles the services that macro resolution draws on: counter sync, device-type lookup, device
 * and device-state caches, synthetic property resolution and a logger. All are settable
 * properties, shared by every context built from this environment.
 */
using Serilog;
using Dratavo.IoT.ManagementServer.Cache;
using Dratavo.IoT.ManagementServer.Services.DeviceTypes;

namespace Dratavo.IoT.ManagementServer.Services.Macros
{
    public class MacroResolvingEnvironment
    {
        public MacrosCounterSyncStrategy CounterSyncStrategy { get; set; }
        public IDeviceTypesInMemoryService DeviceTypesInMemoryService { get; set; }
        public ICacheManagerDeviceState CacheManagerDeviceState { get; set; }
        public ICacheManagerDevice CacheManagerDevice { get; set; }
        public ISyntheticPropertyResolveService SyntheticPropertyResolveService { get; set; }
        public ILogger Log { get; set; }
    }
}
