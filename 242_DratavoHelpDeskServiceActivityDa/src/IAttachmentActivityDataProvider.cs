/*
 * Extends the shared per-type provider contract with a lookup of attachment activities by file id.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.HelpDesk.Service.Activity.Database.Interface
{
    public interface IAttachmentActivityDataProvider
        : IActivityTypeDataProvider
    {
        /// <summary>
        /// Returns plain int values, not attachment records.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Null", Justification = "Read-Only property.")]
        ICollection<int> FindByFileId(string fileId);
    }
}
