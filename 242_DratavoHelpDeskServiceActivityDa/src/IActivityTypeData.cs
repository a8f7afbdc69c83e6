/*
 * Shared view of a per-type activity record, exposing only ActivityId.
 */
namespace Dratavo.HelpDesk.Service.Activity.Database.Interface
{
    public interface IActivityTypeData
    {
        int ActivityId { get; set; }
    }
}
