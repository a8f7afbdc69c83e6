using Dratavo.Connect.ManagementServer.DataStructures.Common;
using Dratavo.Connect.ManagementServer.WebEntities.Pagination;

namespace Dratavo.Connect.ManagementServer.WebEntities.ActivityTracking;

/// <summary>
/// Paging and filter options for TrackableItemsView queries. The constructor creates PageOptions
/// and PageFilters if they are missing and clamps Take into the range 25 to 250, so Take 10 becomes
/// 25 and Take 1000 becomes 250.
/// </summary>
public class ActivityPageAndFilterOptions : PageAndFilterOptions<TrackableItemsView>
{
    public const int MinPageSize = 25;
    public const int MaxPageSize = 250;

    public ActivityPageAndFilterOptions()
    {
        PageOptions ??= new PageOptions();
        PageFilters ??= new PageFilters();

        if (PageOptions.Take < MinPageSize)
        {
            PageOptions.Take = MinPageSize;
        }

        if (PageOptions.Take > MaxPageSize)
        {
            PageOptions.Take = MaxPageSize;
        }
    }
}
