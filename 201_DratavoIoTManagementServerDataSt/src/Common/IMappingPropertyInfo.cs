/*
 * Describes a mapped property as an array of path segments.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.Common
{
    public interface IMappingPropertyInfo
    {
        string[] PropertyPath { get; }
    }
}
