/*
 * Entity identified by a settable int Id.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures
{
    public interface IDatabaseEntity
    {
        int Id { get; set; }
    }
}
