/*
 * A report-item query whose constructor sets the inherited Take to zero.
 */
using Dratavo.Connect.Common;

namespace Dratavo.Connect.ManagementServer.WebEntities.ReportEntities
{
    public class ReportItemsQuery : ItemsQuery
    {
        public ReportItemsQuery()
        {
            // The base constructor runs first, so this overrides any Take default that ItemsQuery
            // sets.
            Take = 0;
        }
    }
}
