/*
 * Holds per-resolution state for macro templates: the environment, fixed at construction, plus the
 * current device and use case, which callers may change between resolutions.
 */
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.Services.Macros
{
    public class MacroResolvingContext
    {
        public MacroResolvingContext(MacroResolvingEnvironment environment)
        {
            Environment = environment;
        }

        public MacroResolvingEnvironment Environment { get; private set; }
        public IDevice Device { get; set; }
        public MacroUseCase UseCase { get; set; }
    }
}
