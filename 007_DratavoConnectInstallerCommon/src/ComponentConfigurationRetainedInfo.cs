/*
 * Holds a flag to copy all properties and an optional set of property names to keep, which is null
 * unless given to the constructor.
 */
namespace Dratavo.Connect.Installer.Common
{
    public class ComponentConfigurationRetainedInfo
    {
        public ComponentConfigurationRetainedInfo(bool copyAllProperties, HashSet<string> propertiesToKeep = null)
        {
            CopyAllProperties = copyAllProperties;
            PropertiesToKeep = propertiesToKeep;
        }

        public bool CopyAllProperties { get; set; } = default;
        public HashSet<string> PropertiesToKeep { get; set; } = default;
    }
}
