/*
 * Groups the services a macro resolution may draw on into settable properties. Nothing here checks
 * that they are assigned.
 */
using Serilog;

using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;

namespace Dratavo.Connect.ManagementServer.Services.Macros
{
    public class MacroResolvingEnvironment
    {
        public MacrosCounterSyncStrategy CounterSyncStrategy { get; set; }

        public IDeviceTypesInMemoryService DeviceTypesInMemoryService { get; set; }

        public ICacheManagerDevice CacheManagerDevice { get; set; }

        public ISyntheticPropertyResolveService? SyntheticPropertyResolveService { get; set; }

        public ILogger Log { get; set; }
    }
}
