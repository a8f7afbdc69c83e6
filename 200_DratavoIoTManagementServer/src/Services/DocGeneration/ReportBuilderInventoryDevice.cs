/*
 * Sets up the inventory device report's columns once, in a static constructor. It hands the base
 * class a table that maps property names of ReportData.NetworkInventoryDevice to the header text
 * shown in the report and to that column's type data. Text columns get a starting size equal to
 * their header length, while date columns are given no size.
 */
using Dratavo.IoT.Common;

namespace Dratavo.IoT.ManagementServer.Services.DocGeneration
{
    public class ReportBuilderInventoryDevice : ReportBuilderInventoryBase<WebEntities.NetworkInventoryDeviceView>
    {
        /// <summary>
        /// Header texts; for the string columns, Length also gives the starting size, so "MAC
        /// ADDRESS" starts at 11.
        /// </summary>
        private const string MacAddressColName = "MAC ADDRESS";
        private const string IpAddressColName = "IP ADDRESS";
        private const string DeviceNameColName = "DEVICE NAME";
        private const string DescriptionColName = "DESCRIPTION";
        private const string ManufacturerColName = "MANUFACTURER";
        private const string ModelColName = "MODEL";
        private const string HostNameColName = "HOST NAME";
        private const string ProtocolAdapterColName = "PROTOCOL ADAPTER";
        private const string FirstSeenColName = "FIRST SEEN";
        private const string LastSeenColName = "LAST SEEN";
        /// <summary>
        /// The two "this search" headers label the FirstTimeAtThisReport and LastTimeAtThisReport
        /// properties.
        /// </summary>
        private const string FirstSeenInThisSearchColName = "FIRST SEEN IN THIS SEARCH";
        private const string LastSeenInThisSearchColName = "LAST SEEN IN THIS SEARCH";
        /// <summary>
        /// This header labels the FirstTimeAtThisIP property.
        /// </summary>
        private const string FirstSeenInThisLocationColName = "FIRST SEEN IN THIS LOCATION";
        private const string LastEditedOnColName = "LAST EDITED ON";
        private const string ManageableInColName = "MANAGEABLE IN";

        /// <summary>
        /// A static constructor runs once, before the first instance is created or any static
        /// member is used, so the call below happens before any report is built with this class.
        /// </summary>
        static ReportBuilderInventoryDevice()
        {
            // Keys come from nameof, so renaming a property on ReportData.NetworkInventoryDevice
            // changes the key here too, and removing one breaks the build. Each value pairs the
            // header text with a ReportColumnTypeData built from a ReportColumnType and, for
            // strings only, the header length.
            ReorderAndRenameDefaultColumnsBy(new()
            {
                [nameof(ReportData.NetworkInventoryDevice.MacAddress)] = (MacAddressColName, new ReportColumnTypeData(ReportColumnType.String, MacAddressColName.Length)),
                [nameof(ReportData.NetworkInventoryDevice.Ip)] = (IpAddressColName, new ReportColumnTypeData(ReportColumnType.String, IpAddressColName.Length)),
                [nameof(ReportData.NetworkInventoryDevice.DeviceName)] = (DeviceNameColName, new ReportColumnTypeData(ReportColumnType.String, DeviceNameColName.Length)),
                [nameof(ReportData.NetworkInventoryDevice.Description)] = (DescriptionColName, new ReportColumnTypeData(ReportColumnType.String, DescriptionColName.Length)),
                [nameof(ReportData.NetworkInventoryDevice.Manufacturer)] = (ManufacturerColName, new ReportColumnTypeData(ReportColumnType.String, ManufacturerColName.Length)),
                [nameof(ReportData.NetworkInventoryDevice.Model)] = (ModelColName, new ReportColumnTypeData(ReportColumnType.String, ModelColName.Length)),
                [nameof(ReportData.NetworkInventoryDevice.HostName)] = (HostNameColName, new ReportColumnTypeData(ReportColumnType.String, HostNameColName.Length)),
                [nameof(ReportData.NetworkInventoryDevice.ProtocolAdapterName)] = (ProtocolAdapterColName, new ReportColumnTypeData(ReportColumnType.String, ProtocolAdapterColName.Length)),
                [nameof(ReportData.NetworkInventoryDevice.FirstSeenTime)] = (FirstSeenColName, new ReportColumnTypeData(ReportColumnType.DateTime)),
                [nameof(ReportData.NetworkInventoryDevice.LastSeenTime)] = (LastSeenColName, new ReportColumnTypeData(ReportColumnType.DateTime)),
                [nameof(ReportData.NetworkInventoryDevice.FirstTimeAtThisReport)] = (FirstSeenInThisSearchColName, new ReportColumnTypeData(ReportColumnType.DateTime)),
                [nameof(ReportData.NetworkInventoryDevice.LastTimeAtThisReport)] = (LastSeenInThisSearchColName, new ReportColumnTypeData(ReportColumnType.DateTime)),
                [nameof(ReportData.NetworkInventoryDevice.FirstTimeAtThisIP)] = (FirstSeenInThisLocationColName, new ReportColumnTypeData(ReportColumnType.DateTime)),
                [nameof(ReportData.NetworkInventoryDevice.LastUpdatedTime)] = (LastEditedOnColName, new ReportColumnTypeData(ReportColumnType.DateTime)),
                [nameof(ReportData.NetworkInventoryDevice.ManageableIn)] = (ManageableInColName, new ReportColumnTypeData(ReportColumnType.String, ManageableInColName.Length))
            });
        }
    }
}
