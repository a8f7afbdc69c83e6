/*
 * Points the framework's resource manager at this assembly's Resources class, so resource lookups
 * read from it.
 */
using Dratavo.HelpDesk.Framework.Core;
namespace Dratavo.HelpDesk.Service.Search.RestApi
{
    public static class ModuleInitializer
    {
        public static void Initialize()
        {
            DratavoResourceManager.ReplaceResourcesResourceManager(typeof(Dratavo.HelpDesk.Service.Search.RestApi.Properties.Resources));
        }
    }
}
