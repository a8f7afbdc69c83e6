/*
 * Passes this assembly's generated Resources type to DratavoResourceManager, replacing the
 * resource manager it uses for resources.
 */
namespace Dratavo.HelpDesk.Service.History.RestApi
{
    using System.Runtime.CompilerServices;
    using Dratavo.HelpDesk.Framework.Core;
    using Dratavo.HelpDesk.Service.History.RestApi.Properties;

    public static class ModuleInitializer
    {
        public static void Initialize()
        {
            DratavoResourceManager.ReplaceResourcesResourceManager(typeof(Resources));
        }
    }
}
