/*
 * Adds inbound email reads and a column-masked update to the per-type provider contract.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.HelpDesk.Service.Activity.Database.Interface
{
    public interface IInboundEmailActivityDataProvider
        : IActivityTypeDataProvider
    {
        [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Null", Justification = "Read-Only property.")]
        ICollection<InboundEmailActivityData> GetAll();
        /// <summary>
        /// Unlike the inherited Update, this overload takes a flags mask of excluded columns.
        /// </summary>
        void Update(InboundEmailActivityData value, InboundEmailActivityDataColumns excludedActivityDataColumns);
    }
}
