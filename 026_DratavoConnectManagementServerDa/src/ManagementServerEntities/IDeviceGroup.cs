/*
 * Device group with a read-only Id, a settable name and an optional, settable ParentId.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities
{
    public interface IDeviceGroup
    {
        int Id { get; }
        string GroupName { get; set; }
        int? ParentId { get; set; }
    }
}
