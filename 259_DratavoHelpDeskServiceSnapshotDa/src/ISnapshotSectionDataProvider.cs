using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Dratavo.HelpDesk.Service.Snapshot.Database.Interface
{
    [GeneratedCode("NG Code Generator", "1.0")]
    public interface ISnapshotSectionDataProvider
    {
        #region GetAll()

        /// <summary>
        /// Returns all SnapshotSectionsData object from the database.
        /// </summary>
        /// <returns>All SnapshotSectionsData object from the database.</returns>
        ICollection<SnapshotSectionsData> GetAll();
        #endregion

        #region 1..N GetByFK_SnapshotSection_ToSnapshot

        /// <summary>
        /// Returns all SnapshotSectionsData object from the database based on a foreign key.
        /// </summary>
        /// <returns>All SnapshotSectionsData object from the database.</returns>
        ICollection<SnapshotSectionsData> GetByFK_SnapshotSection_ToSnapshot(params int[] filter);


        #endregion

        void Insert(SnapshotSectionsData value);

        void Update(SnapshotSectionsData value, SnapshotSectionDataColumns ignoreColumns);

        void Delete(int? snapshotId);

        /// <summary>
        /// Get all the Snapshot sections for the specified snapshot.
        /// </summary>
        /// <param name="snapshotId">The id of the snapshot</param>
        /// <returns>All SnapshotSectionsData</returns>
        IEnumerable<SnapshotSectionsData> GetData(int snapshotId);

        /// <summary>
        /// Get the data for a specific column in the snapshot section data table.
        /// </summary>
        /// <param name="snapshotId">The id of the snapshot for which to get the secion data for.</param>
        /// <param name="dataKey">The name of the section data</param>
        /// <returns>The snapshot section data.</returns>
        SnapshotSectionsData GetBySectionName(int snapshotId, string dataKey);
    }
}
