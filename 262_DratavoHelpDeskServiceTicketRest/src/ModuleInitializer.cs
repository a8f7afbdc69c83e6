/*
 * Hands the assembly's Properties.Resources type to DratavoResourceManager when Initialize runs,
 * replacing the framework's resource manager for these strings.
 */
using Dratavo.HelpDesk.Framework.Core;

namespace Dratavo.HelpDesk.Service.Ticket.RestApi
{
    public static class ModuleInitializer
    {
        public static void Initialize()
        {
            DratavoResourceManager.ReplaceResourcesResourceManager(typeof(Properties.Resources));
        }
    }
}
