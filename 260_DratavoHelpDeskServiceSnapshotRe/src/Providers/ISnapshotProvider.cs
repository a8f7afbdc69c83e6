using System.Threading.Tasks;
using System.Collections.Generic;

using Dratavo.HelpDesk.Service.Contracts.Device;
using Dratavo.HelpDesk.Service.Contracts.Snapshot;

namespace Dratavo.HelpDesk.Service.Snapshot.RestApi.Providers
{
    /// <summary>
    /// Represents the provider for work with device snapshots.
    /// </summary>
    public interface ISnapshotProvider
    {
        /// <summary>
        /// Gets the snapshots of the knox protected devices enrolled in the MobiControl.
        /// </summary>
        IEnumerable<SnapshotModel> GetDeviceSnapshots();

        /// <summary>
        /// Gets the device snapshot by specified identifier.
        /// </summary>
        /// <param name="snapshotId">The unique identifier of snapshot.</param>
        SnapshotModel GetDeviceSnapshot(int snapshotId);

        /// <summary>
        /// Creates a snapshot of the knox protected device.
        /// </summary>
        /// <param name="deviceModel">The device model.</param>
        /// <param name="mcTokens">The access token for calling MobiControl API.</param>
        /// <returns>The device snapshot.</returns>
        Task<SnapshotModel> CreateDeviceSnapshot(DeviceModel deviceModel, Dictionary<string, string> mcTokens);

        /// <summary>
        /// Updates a snapshot of the knox protected device.
        /// </summary>
        /// <param name="snapshotId">The snapshot identifier.</param>
        /// <param name="mcTokens">The MobiControl tokens.</param>
        /// <returns>The device snapshot.</returns>
        Task<SnapshotModel> UpdateDeviceSnapshot(int snapshotId, Dictionary<string, string> mcTokens);

        /// <summary>
        /// Sets the saved state of the device snapshot.
        /// </summary>
        /// <param name="snapshotId">The snapshot identifier.</param>
        /// <param name="value">The saved state.</param>
        /// <returns>The updated snapshot.</returns>
        Task<SnapshotModel> SaveDeviceSnapshot(int snapshotId, bool value);

        /// <summary>
        /// Deletes the expired snapshots.
        /// </summary>
        void DeleteExpiredSnapshots();
    }
}
