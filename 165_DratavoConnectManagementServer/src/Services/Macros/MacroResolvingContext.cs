/*
 * Per-resolution state: the environment is fixed at construction, while Device and UseCase can be
 * set so one instance can be reused across devices.
 */
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.Services.Macros
{
    public class MacroResolvingContext
    {
        public MacroResolvingContext(MacroResolvingEnvironment environment)
        {
            Environment = environment;
        }

        public MacroResolvingEnvironment Environment { get; private set; }

        public IDevice? Device { get; set; }

        public MacroUseCase UseCase { get; set; }
    }
}
