using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Cloning;
using Dratavo.Connect.Common.HostAccess;
using Dratavo.Connect.Common.LocalSettings;
using Dratavo.Connect.Common.Logging;

namespace Dratavo.Connect.Installer.Common.Actions
{
    /// <summary>
    /// Base class for version-specific actions.
    /// This class provides default behavior; override BuildWebServerRoot or GetProgramFilesFolderNames in derived classes as needed.
    /// </summary>
    public abstract class NamespaceSpecificActionsBase
    {
        /// <summary>Build web server root path (namespace-specific).</summary>
        public abstract string BuildWebServerRoot(string installDir);

        /// <summary>
        /// Returns the Program Files folder name(s) for this service.
        /// Default: single folder from TrimConnectExecutablePathDownToProgramFiles last segment.
        /// </summary>
        public virtual string[] GetProgramFilesFolderNames(ConnectComponentInfo componentInfo)
        {
            string foldername = Paths.TrimConnectExecutablePathDownToProgramFiles(componentInfo.ServicePath);
            // Keeps only the last segment of the trimmed path. For example, C:\Program
            // Files\Vendor\App yields "App".
            string lastFolder = new DirectoryInfo(foldername).Name;
            // The default always returns one name. Overrides may return several when a service
            // uses more than one folder.
            return [lastFolder];
        }
    }
}
