using Dratavo.Connect.Common.Definitions.FileStoreModels;

namespace Dratavo.Connect.FileStoreService.Pagination;

/// <summary>
/// Query string of GET files/info, the same parameters the management server forwards.
/// </summary>
public class FileStoreItemsQuery
{
    /// <summary>
    /// Part of the file name to look for; empty matches every file.
    /// </summary>
    public string Query { get; set; }
    /// <summary>
    /// A key of SelectorsMap.OrderBy ("ext" stands for Extension).
    /// </summary>
    public string SortProperty { get; set; } = "LastModified";
    public bool SortAsc { get; set; }
    public int Skip { get; set; }
    public int Take { get; set; } = 100;
    public FileRemovalFilter RemovalFilter { get; set; }
    public FileStoreFilePurpose? FilestoreFilePurpose { get; set; }
}
