/*
 * Device group with a read-only Id, an editable name and an optional parent group id.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities
{
    public interface IDeviceGroup
    {
        int Id { get; }
        string GroupName { get; set; }
        int? ParentId { get; set; }
    }
}
