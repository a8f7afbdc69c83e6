/*
 * Declares data access for email addresses attached to activities: insert, single and bulk update,
 * delete by key, and reads of all rows, by recipient, or by an id list through
 * GetByfk_ActivityEmail_Activity. It stands alone and does not extend IActivityTypeDataProvider.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.HelpDesk.Service.Activity.Database.Interface
{
    [SuppressMessage("Microsoft.Maintainability", "CA1502: Maximum cyclomatic complexity is 12.", Justification = "Generated code.")]
    [SuppressMessage("Microsoft.Maintainability", "CA1506: Avoid excessive class coupling.", Justification = "Generated code.")]
    [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Null", Justification = "Generated code.")]
    [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "long", Justification = "Generated code.")]
    [SuppressMessage("Dratavo.Framework", "FX1005: NamedParamsFirstRule", Justification = "Generated code.")]
    public interface IActivityEmailAddressDataProvider
    {
        void Insert(ActivityEmailAddressData value);
        ICollection<ActivityEmailAddressData> GetByRecipientId(int? recipientId);
        ICollection<ActivityEmailAddressData> GetByfk_ActivityEmail_Activity(params int[] filter);
        void Update(IEnumerable<ActivityEmailAddressData> entities);
        /// <summary>
        /// The mask names the ActivityEmailAddressDataColumns to leave out of the update; each
        /// column is one bit, so several combine with |.
        /// </summary>
        void Update(ActivityEmailAddressData value, ActivityEmailAddressDataColumns excludedActivityDataColumns);
        ICollection<ActivityEmailAddressData> GetAll();
        void Delete(int? activityEmailAddressId);
    }
}
