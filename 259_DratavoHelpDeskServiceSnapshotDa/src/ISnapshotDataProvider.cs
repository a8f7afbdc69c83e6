using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.HelpDesk.Service.Snapshot.Database.Interface
{

    [GeneratedCode("NG Code Generator", "1.0")]
    public interface ISnapshotDataProvider
    {
        #region GetAll()

        /// <summary>
        /// Returns all SnapshotData object from the database.
        /// </summary>
        /// <returns>All SnapshotData object from the database.</returns>
        ICollection<SnapshotData> GetAll();
        #endregion

        #region 1...1 Get 

        /// <summary>
        /// Returns a SnapshotData for the specified .
        /// </summary>
        /// <returns>A SnapshotData for the specified .</returns>
        SnapshotData Get(int? snapshotId);
        #endregion

        #region 1..N GetByPK

        /// <summary>
        /// Returns all SnapshotData object from the database based on a index.
        /// </summary>
        /// <returns>All SnapshotData object from the database.</returns>
        ICollection<SnapshotData> GetByDeviceId(String deviceId);
        #endregion

        void Insert(SnapshotData value);

        void Update(SnapshotData value, SnapshotDataColumns ignoreColumns);

        void Delete(int? snapshotId);
    }
}
