/*
 * Fixes the columns of the network inventory device report. Its static constructor runs before the
 * type is first used and keeps only the listed properties in the default column set, in the listed
 * order, with fixed titles and column types. The configuration lives in the base class's static
 * state for NetworkInventoryDeviceView, so it does not affect the summary report's columns.
 */
using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services.DocGeneration
{
	public class ReportBuilderInventoryDevice : ReportBuilderInventoryBase<NetworkInventoryDeviceView>
	{
		#region Constants

		/// <summary>
		/// For each text column, the title's length is passed to ReportColumnTypeData as its second
		/// argument; MAC ADDRESS gives 11.
		/// </summary>
		private const string MacAddressColName = "MAC ADDRESS";
		private const string IpAddressColName = "IP ADDRESS";
		private const string DeviceNameColName = "DEVICE NAME";
		private const string DescriptionColName = "DESCRIPTION";
		private const string ManufacturerColName = "MANUFACTURER";
		private const string ModelColName = "MODEL";
		private const string HostNameColName = "HOST NAME";
		private const string ProtocolAdapterColName = "PROTOCOL ADAPTER";
		/// <summary>
		/// Time columns get DateTime type data without a length argument.
		/// </summary>
		private const string FirstSeenColName = "FIRST SEEN";
		private const string LastSeenColName = "LAST SEEN";
		private const string FirstSeenInThisSearchColName = "FIRST SEEN IN THIS SEARCH";
		private const string LastSeenInThisSearchColName = "LAST SEEN IN THIS SEARCH";
		private const string FirstSeenInThisLocationColName = "FIRST SEEN IN THIS LOCATION";
		private const string LastEditedOnColName = "LAST EDITED ON";
		private const string ManageableInColName = "MANAGEABLE IN";

		#endregion

		#region Methods
		/// <summary>
		/// Runs before any instance of this builder exists. Calling
		/// ReorderAndRenameDefaultColumnsBy here first triggers the base static constructor that
		/// fills PropertiesConfig.
		/// </summary>
		static ReportBuilderInventoryDevice()
		{
			// Dictionary order becomes column order, MAC address first and manageable-in last. Any
			// NetworkInventoryDeviceView property that is not listed is left out by default, but
			// it can still be requested explicitly through SetData. Keys are lower-cased inside
			// the call, so the nameof values match the lower-case configuration keys.
			ReorderAndRenameDefaultColumnsBy(new Dictionary<string, (string, ReportColumnTypeData)>
                {
                    { nameof(NetworkInventoryDeviceView.MacAddress), (MacAddressColName, new ReportColumnTypeData(typeArg: ReportColumnType.String, MacAddressColName.Length)) },
                    { nameof(NetworkInventoryDeviceView.Ip), (IpAddressColName, new ReportColumnTypeData(typeArg: ReportColumnType.String, IpAddressColName.Length)) },
                    { nameof(NetworkInventoryDeviceView.DeviceName), (DeviceNameColName, new ReportColumnTypeData(typeArg: ReportColumnType.String, DeviceNameColName.Length)) },
                    { nameof(NetworkInventoryDeviceView.Description), (DescriptionColName, new ReportColumnTypeData(typeArg: ReportColumnType.String, DescriptionColName.Length)) },
                    { nameof(NetworkInventoryDeviceView.Manufacturer), (ManufacturerColName, new ReportColumnTypeData(typeArg: ReportColumnType.String, ManufacturerColName.Length)) },
                    { nameof(NetworkInventoryDeviceView.Model), (ModelColName, new ReportColumnTypeData(typeArg: ReportColumnType.String, ModelColName.Length)) },
                    { nameof(NetworkInventoryDeviceView.HostName), (HostNameColName, new ReportColumnTypeData(typeArg: ReportColumnType.String, HostNameColName.Length)) },
                    { nameof(NetworkInventoryDeviceView.ProtocolAdapterName), (ProtocolAdapterColName, new ReportColumnTypeData(typeArg: ReportColumnType.String, ProtocolAdapterColName.Length)) },
                    { nameof(NetworkInventoryDeviceView.FirstSeenTime), (FirstSeenColName, new ReportColumnTypeData(typeArg: ReportColumnType.DateTime)) },
                    { nameof(NetworkInventoryDeviceView.LastSeenTime), (LastSeenColName, new ReportColumnTypeData(typeArg: ReportColumnType.DateTime)) },
                    { nameof(NetworkInventoryDeviceView.FirstTimeAtThisReport), (FirstSeenInThisSearchColName, new ReportColumnTypeData(typeArg: ReportColumnType.DateTime)) },
                    { nameof(NetworkInventoryDeviceView.LastTimeAtThisReport), (LastSeenInThisSearchColName, new ReportColumnTypeData(typeArg: ReportColumnType.DateTime)) },
                    { nameof(NetworkInventoryDeviceView.FirstTimeAtThisIP), (FirstSeenInThisLocationColName, new ReportColumnTypeData(typeArg: ReportColumnType.DateTime)) },
                    { nameof(NetworkInventoryDeviceView.LastUpdatedTime), (LastEditedOnColName, new ReportColumnTypeData(typeArg: ReportColumnType.DateTime)) },
                    { nameof(NetworkInventoryDeviceView.ManageableIn), (ManageableInColName, new ReportColumnTypeData(typeArg: ReportColumnType.String, ManageableInColName.Length)) }
                });
		}
		#endregion
	}
}
