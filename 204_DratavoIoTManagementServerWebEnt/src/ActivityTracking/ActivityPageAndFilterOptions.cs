/*
 * Holds paging and filter options for activity listings. The constructor makes sure both option
 * objects exist and pulls the page size into a fixed range.
 */
using Dratavo.IoT.ManagementServer.DataStructures.Common;
using Dratavo.IoT.ManagementServer.WebEntities.Pagination;

namespace Dratavo.IoT.ManagementServer.WebEntities.ActivityTracking
{
    public class ActivityPageAndFilterOptions : PageAndFilterOptions<TrackableItemsView>
    {
        /// <summary>
        /// These are the inclusive bounds the constructor applies to PageOptions.Take.
        /// </summary>
        public const int MinPageSize = 25;
        public const int MaxPageSize = 250;

        public ActivityPageAndFilterOptions()
        {
            // Creates the options only when the base left them null, so the Take checks below
            // never dereference null.
            if (this.PageOptions == null)
            {
                this.PageOptions = new PageOptions();
            }

            if (this.PageFilters == null)
            {
                this.PageFilters = new PageFilters();
            }

            // The checks run once, at construction. For example, a Take of 0 becomes 25, a Take of
            // 1000 becomes 250, and 100 is kept.
            if (this.PageOptions.Take < MinPageSize)
            {
                this.PageOptions.Take = MinPageSize;
            }

            if (this.PageOptions.Take > MaxPageSize)
            {
                this.PageOptions.Take = MaxPageSize;
            }
        }
    }
}
