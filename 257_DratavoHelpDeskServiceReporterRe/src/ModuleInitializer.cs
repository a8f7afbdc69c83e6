using Dratavo.HelpDesk.Framework.Core;

namespace Dratavo.HelpDesk.Service.Reporter.RestApi
{
    /// <summary>
    /// This module initializer will be called by the module loader to initialize this assembly. 
    /// </summary>
    public static class ModuleInitializer
    {
        /// <summary>
        /// Initializes this instance. 
        /// </summary>
        public static void Initialize()
        {
            // replace Framework Resources instance from the module 
            DratavoResourceManager.ReplaceResourcesResourceManager(typeof(Properties.Resources));
        }
    }
}
