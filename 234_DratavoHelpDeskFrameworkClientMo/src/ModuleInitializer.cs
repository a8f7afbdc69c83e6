using System.Diagnostics.CodeAnalysis;
using Dratavo.HelpDesk.Framework.Client.MobiControl.Properties;
using Dratavo.HelpDesk.Framework.Core;

namespace Dratavo.HelpDesk.Framework.Client.MobiControl
{
    /// <summary>
    /// Module initializer replaces core framework resources with Rest Client related resources
    /// </summary>
    public static class ModuleInitializer
    {
        /// <summary>
        /// Initialize the the Client module
        /// </summary>
        public static void Initialize()
        {
            // Replaces the core framework resources with the Rest client related resources
            DratavoResourceManager.ReplaceResourcesResourceManager(typeof(Resources));
        }
    }
}
