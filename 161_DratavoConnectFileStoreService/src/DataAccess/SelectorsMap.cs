/*
 * Maps ten lower-case FileMetadata property names to selector expressions, which callers look up
 * by a field name to choose how FileMetadata queries are ordered.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Dratavo.Connect.FileStoreService.DataAccess.Models;

namespace Dratavo.Connect.FileStoreService.DataAccess
{
    public class SelectorsMap
    {
        /// <summary>
        /// Because the comparer ignores case, "Size", "size" and "SIZE" all find the same entry, so
        /// the ToLower on the keys has no effect on matching. Unlisted properties such as Token
        /// have no entry, and the indexer throws KeyNotFoundException for them.
        /// </summary>
        public static Dictionary<string, Expression<Func<FileMetadata, object>>> OrderBy =
            new Dictionary<string, Expression<Func<FileMetadata, object>>>(StringComparer.OrdinalIgnoreCase)
            {
                { nameof(FileMetadata.Extension).ToLower(), x => x.Extension },
                { nameof(FileMetadata.FolderPath).ToLower(), x => x.FolderPath },
                { nameof(FileMetadata.IsRemoved).ToLower(), x => x.IsRemoved },
                { nameof(FileMetadata.LastModified).ToLower(), x => x.LastModified },
                { nameof(FileMetadata.Name).ToLower(), x => x.Name },
                { nameof(FileMetadata.Sha256Hash).ToLower(), x => x.Sha256Hash },
                { nameof(FileMetadata.Size).ToLower(), x => x.Size },
                { nameof(FileMetadata.RemovalDate).ToLower(), x => x.RemovalDate },
                { nameof(FileMetadata.Description).ToLower(), x => x.Description },
                { nameof(FileMetadata.RemovalAllowedFromFS).ToLower(), x => x.RemovalAllowedFromFS }
            };
    }
}
