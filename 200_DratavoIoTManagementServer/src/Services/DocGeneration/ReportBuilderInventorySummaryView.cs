/*
 * Gives the inventory summary report its column set in a static constructor. Manufacturer and
 * model are text columns whose starting size is the header length, 12 and 5. The device count is
 * an integer column with no size.
 */
using Dratavo.IoT.Common;

namespace Dratavo.IoT.ManagementServer.Services.DocGeneration
{
    public class ReportBuilderInventorySummaryView : ReportBuilderInventoryBase<WebEntities.NetworkInventorySummaryView>
    {
        private const string ManufacturerColName = "MANUFACTURER";
        private const string ModelColName = "MODEL";
        private const string NoOfDevicesColName = "NO. OF DEVICES";

        static ReportBuilderInventorySummaryView()
        {
            ReorderAndRenameDefaultColumnsBy(new()
            {
                [nameof(ReportData.NetworkInventorySummary.Manufacturer)] = (ManufacturerColName, new ReportColumnTypeData(ReportColumnType.String, ManufacturerColName.Length)),
                [nameof(ReportData.NetworkInventorySummary.Model)] = (ModelColName, new ReportColumnTypeData(ReportColumnType.String, ModelColName.Length)),
                [nameof(ReportData.NetworkInventorySummary.Count)] = (NoOfDevicesColName, new ReportColumnTypeData(ReportColumnType.Integer)),
            });
        }
    }
}
