/*
 * Pagination and filter options for certificate listings. Its constructor creates page options and
 * filters when they are missing and clamps the page size into the range 25 to 250.
 */
using Dratavo.Connect.ManagementServer.DataStructures.Common;
using Dratavo.Connect.ManagementServer.WebEntities.Pagination;

namespace Dratavo.Connect.ManagementServer.WebEntities.Certificates;

public class CertificatePageAndFilterOptions : PageAndFilterOptions<CertificateDataView>
{
    public const int MinPageSize = 25;
    public const int MaxPageSize = 250;

    public CertificatePageAndFilterOptions()
    {
        PageOptions ??= new PageOptions();
        PageFilters ??= new PageFilters();

        // For example, a Take of 10 becomes 25 and a Take of 400 becomes 250.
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
