/*
 * Short-backed artefact kinds, holding only the zero-valued Unknown member.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking
{
    public enum ActivityArtefactTypes : short
    {
        Unknown = 0
    }
}
