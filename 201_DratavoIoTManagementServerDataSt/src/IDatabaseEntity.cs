/*
 * Gives a persisted entity a readable and writable int Id.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures
{
    public interface IDatabaseEntity
    {
        int Id { get; set; }
    }
}
