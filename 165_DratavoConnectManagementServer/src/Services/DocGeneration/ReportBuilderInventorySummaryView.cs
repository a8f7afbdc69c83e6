/*
 * Limits the network inventory summary report's default columns to manufacturer, model and device
 * count, in that order, by reconfiguring the base class's static column state for
 * NetworkInventorySummaryView once before first use.
 */
using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services.DocGeneration
{
	public class ReportBuilderInventorySummaryView : ReportBuilderInventoryBase<NetworkInventorySummaryView>
	{
		#region Constants
		private const string ManufacturerColName = "MANUFACTURER";
		private const string ModelColName = "MODEL";
		private const string NoOfDevicesColName = "NO. OF DEVICES";
		#endregion

		static ReportBuilderInventorySummaryView()
		{
			// The count column is numeric and, unlike the two text columns, gets no length value
			// from its title.
			ReorderAndRenameDefaultColumnsBy(new Dictionary<string, (string, ReportColumnTypeData)>
                {
                    { nameof(NetworkInventorySummaryView.Manufacturer), (ManufacturerColName, new ReportColumnTypeData(typeArg: ReportColumnType.String, ManufacturerColName.Length)) },
                    { nameof(NetworkInventorySummaryView.Model), (ModelColName, new ReportColumnTypeData(typeArg: ReportColumnType.String, ModelColName.Length)) },
                    { nameof(NetworkInventorySummaryView.Count), (NoOfDevicesColName, new ReportColumnTypeData(typeArg: ReportColumnType.Numeric)) }
                });
		}
	}
}
