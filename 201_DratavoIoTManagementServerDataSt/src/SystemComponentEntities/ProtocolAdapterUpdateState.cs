using Dratavo.IoT.Common;
using System;

namespace Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities
{
    /// <summary>
    /// Object to hold onto the update state of a ProtocolAdapter.
    /// </summary>
    public class ProtocolAdapterUpdateState
    {
        /// <summary>
        /// The id of the <see cref="ProtocolAdapter"/> whose state this instance is tracking.
        /// </summary>
        public int ProtocolAdapterId { get; set; }

        /// <summary>
        /// Contains the Update status of this <see cref="ProtocolAdapter"/>.
        /// </summary>
        public ProtocolAdapterUpdateStatus ProtocolAdapterUpdateStatus { get; set; }

        /// <summary>
        /// Tracks the number of retry attempts for updating a ProtocolAdapter.
        /// This property maintains the count of update attempts made for a
        /// ProtocolAdapter when its state transitions from rejected to another
        /// state. The value is incremented with each retry attempt to update the
        /// ProtocolAdapter and helps in implementing retry logic and limits on
        /// the number of allowed retries.
        /// </summary>
        public int ProtocolAdapterUpdateAttemptCount { get; set; }

        /// <summary>
        /// Tracks the timestamp when a remote update was initiated for a ProtocolAdapter.
        /// This property is used to monitor the duration of remote updates and determine
        /// if updates are taking longer than expected. The value is nullable to handle
        /// cases where no update has been initiated.
        /// </summary>
        public DateTimeOffset? RemoteUpdateStartedTimestamp { get; set; }

        /// <summary>
        /// Tracks the deployed version of this Protocol Adapter.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="id">ProtocolAdapter id.</param>
        /// <param name="isUpToDate">Is the ProtocolAdapter on the most recent version.</param>
        /// <param name="version">The current version to initialize the <see cref="ProtocolAdapterUpdateState"/> with.</param>
        public ProtocolAdapterUpdateState(int id, bool isUpToDate, string version)
        {
            // The attempt count stays 0 and RemoteUpdateStartedTimestamp stays null here, so a new
            // state always starts with no retries and no running remote update.
            ProtocolAdapterId = id;
            // The boolean maps to exactly two starting statuses, UpToDate or UpdateAvailable. Any
            // other status can only be reached by assigning ProtocolAdapterUpdateStatus after
            // construction.
            ProtocolAdapterUpdateStatus = isUpToDate ? ProtocolAdapterUpdateStatus.UpToDate : ProtocolAdapterUpdateStatus.UpdateAvailable;
            // The version is stored as given, with no check, so null or empty passes straight
            // through. It records the deployed version, whichever of the two starting statuses is
            // chosen.
            Version = version;
        }
    }
}
