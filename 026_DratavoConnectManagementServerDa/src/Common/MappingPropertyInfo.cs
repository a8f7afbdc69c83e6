/*
 * Holds the source member chain for one mapped property, root member first.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.Common
{
    public class MappingPropertyInfo
    {
        public string[] PropertyPath { get; set; }
    }
}
