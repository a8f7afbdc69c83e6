/*
 * Declares the contract shared by per-type activity providers, which handle their records through
 * the IActivityTypeData view.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.HelpDesk.Service.Activity.Database.Interface
{
    [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Null", Justification = "Read-Only property.")]
    public interface IActivityTypeDataProvider
    {
        /// <summary>
        /// Callers read these flags per provider; TicketActivityDataProvider reports CanUpdate
        /// false and CanDelete true.
        /// </summary>
        bool CanUpdate { get; }

        bool CanDelete { get; }

        void Insert(IActivityTypeData value);

        void Update(IActivityTypeData value);

        void Delete(int? activityId);

        IActivityTypeData Get(int? activityId, bool forUpdate);

        ICollection<IActivityTypeData> GetSpecific(params int[] filter);
    }
}
