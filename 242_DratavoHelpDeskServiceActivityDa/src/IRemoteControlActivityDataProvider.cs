/*
 * Adds a lookup of remote control activities by device id to the per-type provider contract.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.HelpDesk.Service.Activity.Database.Interface
{
    public interface IRemoteControlActivityDataProvider
        : IActivityTypeDataProvider
    {
        /// <summary>
        /// A device id may match several records.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Null", Justification = "Read-Only property.")]
        ICollection<RemoteControlActivityData> GetByDeviceId(string deviceId);
    }
}
