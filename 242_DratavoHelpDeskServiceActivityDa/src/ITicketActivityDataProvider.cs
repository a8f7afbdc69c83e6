/*
 * Adds a ticket id lookup to the per-type provider contract.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.HelpDesk.Service.Activity.Database.Interface
{
    public interface ITicketActivityDataProvider
        : IActivityTypeDataProvider
    {
        /// <summary>
        /// TicketActivityDataProvider returns an empty list, not null, when no row matches.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Null", Justification = "Read-Only property.")]
        ICollection<TicketActivityData> GetByTicketId(string ticketId, bool forUpdate);
    }
}
