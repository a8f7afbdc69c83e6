using System.Collections.Generic;

namespace Dratavo.Connect.FileStoreService.Pagination;

/// <summary>
/// One page of items and the number of all items that matched.
/// </summary>
public class PaginatedItems<T>
{
    public List<T> Items { get; set; }
    public int TotalCount { get; set; }
}
