using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Service.Attachment.RestApi.Properties;

namespace Dratavo.HelpDesk.Service.Attachment.RestApi
{
    /// <summary>
    /// The initializer class used to configure module specific configuration
    /// </summary>
    public static class ModuleInitializer
    {
        public static void Initialize()
        {
            // Swaps in this assembly's Resources type so that framework lookups resolve against
            // this module's strings.
            DratavoResourceManager.ReplaceResourcesResourceManager(typeof (Resources));
        }
    }
}
