/*
 * Carries keyed paging state: a page size (default BatchingHelper.DefaultBatchSize) and a start
 * key, whose flag separates "no key" from a key equal to default.
 */
namespace Dratavo.Connect.Common;

using Dratavo.Connect.Common;

public class BatchingPageInfo<TKey>
{
    public int PageSize { get; }
    public TKey? FromKey { get; }
    public bool IsFromKeyDefined { get; }

    public BatchingPageInfo(bool isFromKeyDefined, TKey? fromKey = default, int? pageSize = null)
    {
        PageSize = pageSize ?? BatchingHelper.DefaultBatchSize;
        IsFromKeyDefined = isFromKeyDefined;
        FromKey = fromKey;
    }
}
