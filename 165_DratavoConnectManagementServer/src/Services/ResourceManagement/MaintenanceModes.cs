/*
 * Lists three maintenance levels; Nothing comes first, so it is the default value.
 */
namespace Dratavo.Connect.ManagementServer.Services.ResourceManagement;

public enum MaintenanceModes
{
    Nothing,
    Soft,
    Hard
}
