using System;

using Dratavo.HelpDesk.Service.Contracts.Snapshot;
using Dratavo.HelpDesk.Service.Snapshot.Database.Interface;

namespace Dratavo.HelpDesk.Service.Snapshot.RestApi.Models
{
    /// <summary>
    /// Represents a set of extensions for the <see cref="SnapshotModel"/> type.
    /// </summary>
    public static class SnapshotModelExtensions
    {
        /// <summary>
        /// Converts the instance to a <see cref="SnapshotData"/> entity.
        /// </summary>
        /// <param name="snapshotModel">The snapshot model.</param>
        /// <exception cref="System.ArgumentNullException">snapshotModel</exception>
        public static SnapshotData ToData(this SnapshotModel snapshotModel)
        {
            // A null model is rejected up front rather than producing an entity with default
            // values.
            if (snapshotModel == null) throw new ArgumentNullException("snapshotModel");

            // Every field is copied as is; the nullable entity columns receive real values here,
            // so a converted model never stores nulls for them.
            return new SnapshotData
            {
                SnapshotId = snapshotModel.SnapshotId,

                DeviceId = snapshotModel.DeviceId,

                Kind = snapshotModel.Kind,
                Family = snapshotModel.Family,

                McDeviceId = snapshotModel.McDeviceId,

                McConnectionId = snapshotModel.McConnectionId,

                SnapshotDate = snapshotModel.SnapshotDate,

                IsSaved = snapshotModel.IsSaved
            };
        }

        /// <summary>
        /// Converts the instance to a <see cref="SnapshotModel"/> entity.
        /// </summary>
        /// <param name="snapshotData">The snapshot data.</param>
        /// <exception cref="System.ArgumentNullException">snapshotData</exception>
        public static SnapshotModel ToModel(this SnapshotData snapshotData)
        {
            // A null entity is rejected up front, so callers never get a half-filled model.
            if (snapshotData == null) throw new ArgumentNullException("snapshotData");

            // Nullable columns fall back to defaults: a missing connection becomes 0, a missing
            // date becomes DateTime.MinValue and a missing saved flag becomes false, so an unsaved
            // row and one with no flag look the same.
            return new SnapshotModel
            {
                SnapshotId = snapshotData.SnapshotId,

                DeviceId = snapshotData.DeviceId,

                Kind = snapshotData.Kind,
                Family = snapshotData.Family,

                McDeviceId = snapshotData.McDeviceId,

                McConnectionId = snapshotData.McConnectionId ?? 0,

                SnapshotDate = snapshotData.SnapshotDate ?? default(DateTime),

                IsSaved = snapshotData.IsSaved ?? false
            };
        }
    }
}
