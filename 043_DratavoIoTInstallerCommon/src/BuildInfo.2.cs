/*
 * Holds the build details that EmbeddedResourceReader fills in from an embedded key=value text
 * resource.
 */
namespace Dratavo.IoT.Installer.Common
{
    public class BuildInfo
    {
        public string VersionNumber { get; set; }

        public string BuildNumber { get; set; }

        public string GitBranch { get; set; }

        public string GitHash { get; set; }
    }
}
