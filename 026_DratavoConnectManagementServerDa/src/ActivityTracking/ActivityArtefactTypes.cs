/*
 * Artefact kinds as short values; Unknown (0) is the only named member, so zero and default values
 * map to it.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking
{
    public enum ActivityArtefactTypes : short
    {
        Unknown = 0,
    }
}
