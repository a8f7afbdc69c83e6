/*
 * Enumerations for product configuration status and the update-or-delete action.
 */
namespace Dratavo.TelnoNex.DraveNia.AndroidWork.ManagedConfigurations
{
    public enum ProductConfigurationStatus
    {
        Updated,

        Removed,
    }

    public enum ProductActionUpdateDelete
    {
        Update,

        Delete
    }
}
