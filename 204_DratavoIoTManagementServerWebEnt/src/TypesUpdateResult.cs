/*
 * Outcome for each type in a types update: new, updated or deleted.
 */
namespace Dratavo.IoT.ManagementServer.WebEntities
{
    public enum TypesUpdateResult
    {
        New,
        Updated,
        Deleted
    }
}
