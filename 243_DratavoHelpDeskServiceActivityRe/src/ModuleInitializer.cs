using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Service.Activity.RestApi.Properties;

namespace Dratavo.HelpDesk.Service.Activity.RestApi
{
    /// <summary>
    ///     Used by the ModuleInit. All code inside the Initialize method is ran as soon as the assembly is loaded or code is executed.
    /// </summary>
    public static class ModuleInitializer
    {
        /// <summary>
        ///     This method is executed when the application is first executed. This is additional
        ///     initialization for the library.
        /// </summary>
        public static void Initialize()
        {
            // Swaps the generic resource manager for one backed by this assembly's Resources type,
            // so localized strings resolve here before any other code in the assembly reads them.
            DratavoResourceManager.ReplaceResourcesResourceManager(typeof(Resources));
        }
    }
}
