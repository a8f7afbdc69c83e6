/*
 * Holds a property path as an array of string segments.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.Common
{
    public interface IMappingPropertyInfo
    {
        string[] PropertyPath { get; }
    }
}
