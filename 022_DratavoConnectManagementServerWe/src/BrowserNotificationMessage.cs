/*
 * Describes a browser notification as a flat bag of optional fields. The paired attributes on
 * every property give it the same camelCase JSON names under both Newtonsoft.Json and
 * System.Text.Json. Most fields matter only for certain notification types, so a message fills a
 * subset and leaves the rest null or zero. ToString builds a one-line log summary. It hands the
 * device id list to GetDeviceIdsForPushMessage so long lists stay short, and it adds license
 * figures only when a threshold is set.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class BrowserNotificationMessage
    {
        [JsonProperty("messageId")]
        [JsonPropertyName("messageId")]
        public BrowserNotificationType? MessageId { get; set; }

        [JsonProperty("extendedType")]
        [JsonPropertyName("extendedType")]
        public BrowserNotificationExtendedType? ExtendedType { get; set; }

        [JsonProperty("actionName")]
        [JsonPropertyName("actionName")]
        public string ActionName { get; set; }

        [JsonProperty("deviceName")]
        [JsonPropertyName("deviceName")]
        public string DeviceName { get; set; }

        [JsonProperty("deviceTypeName")]
        [JsonPropertyName("deviceTypeName")]
        public string DeviceTypeName { get; set; }

        [JsonProperty("protocolName")]
        [JsonPropertyName("protocolName")]
        public string ProtocolName { get; set; }

        [JsonProperty("protocolAdapterName")]
        [JsonPropertyName("protocolAdapterName")]
        public string ProtocolAdapterName { get; set; }

        [JsonProperty("protocolAdapterId")]
        [JsonPropertyName("protocolAdapterId")]
        public int ProtocolAdapterId { get; set; }

        [JsonProperty("protocolInstanceName")]
        [JsonPropertyName("protocolInstanceName")]
        public string ProtocolInstanceName { get; set; }

        [JsonProperty("groupName")]
        [JsonPropertyName("groupName")]
        public string GroupName { get; set; }

        [JsonProperty("actionMessage")]
        [JsonPropertyName("actionMessage")]
        public string ActionMessage { get; set; }

        [JsonProperty("actionConfigurationName")]
        [JsonPropertyName("actionConfigurationName")]
        public string ActionConfigurationName { get; set; }

        /// <summary>
        /// Nullable, so the absence of an error code stays distinct from a code of 0.
        /// </summary>
        [JsonProperty("errorCode")]
        [JsonPropertyName("errorCode")]
        public int? ErrorCode { get; set; }

        [JsonProperty("deviceIds")]
        [JsonPropertyName("deviceIds")]
        public IEnumerable<int> DeviceIds { get; set; }

        [JsonProperty("isTriggeredByRule")]
        [JsonPropertyName("isTriggeredByRule")]
        public bool IsTriggeredByRule { get; set; }

        [JsonProperty("licenseThresholdLimit")]
        [JsonPropertyName("licenseThresholdLimit")]
        public int LicenseThresholdLimit { get; set; }

        [JsonProperty("approvedDeviceCount")]
        [JsonPropertyName("approvedDeviceCount")]
        public int ApprovedDeviceCount { get; set; }

        [JsonProperty("totalLicenseLimit")]
        [JsonPropertyName("totalLicenseLimit")]
        public int TotalLicenseLimit { get; set; }

        /// <summary>
        /// The wire name is the singular deviceTypeId even though the value is a list of ids.
        /// </summary>
        [JsonProperty("deviceTypeId")]
        [JsonPropertyName("deviceTypeId")]
        public List<int> DeviceTypeIds { get; set; }

        [JsonProperty("transactionId")]
        [JsonPropertyName("transactionId")]
        public uint TransactionId { get; set; }

        [JsonProperty("reportId")]
        [JsonPropertyName("reportId")]
        public int? ReportId { get; set; }

        [JsonProperty("reportName")]
        [JsonPropertyName("reportName")]
        public string ReportName { get; set; }

        [JsonProperty("reportPreviousSearchTime")]
        [JsonPropertyName("reportPreviousSearchTime")]
        public System.DateTimeOffset? ReportPreviousSearchTime { get; set; }

        [JsonProperty("devicesCount")]
        [JsonPropertyName("devicesCount")]
        public int DevicesCount { get; set; }

        [JsonProperty("foundDevicesCount")]
        [JsonPropertyName("foundDevicesCount")]
        public int FoundDevicesCount { get; set; }

        [JsonProperty("newDevicesCount")]
        [JsonPropertyName("newDevicesCount")]
        public int NewDevicesCount { get; set; }

        [JsonProperty("failedPaCount")]
        [JsonPropertyName("failedPaCount")]
        public int FailedPaCount { get; set; }

        [JsonProperty("apiSessionId")]
        [JsonPropertyName("apiSessionId")]
        public string ApiSessionId { get; set; }

        [JsonProperty("bulkImportDevicesTotalCount")]
        [JsonPropertyName("bulkImportDevicesTotalCount")]
        public int BulkImportDevicesTotalCount { get; set; }

        [JsonProperty("bulkImportDevicesFailureCount")]
        [JsonPropertyName("bulkImportDevicesFailureCount")]
        public int BulkImportDevicesFailureCount { get; set; }

        [JsonProperty("affectedUserIds")]
        [JsonPropertyName("affectedUserIds")]
        public IEnumerable<int> AffectedUserIds { get; set; }

        [JsonProperty("propertyIds")]
        [JsonPropertyName("propertyIds")]
        public IEnumerable<string> PropertyIds { get; set; }

        /// <summary>
        /// Produces a single-line summary for logs from the core fields, with license figures
        /// appended conditionally.
        /// </summary>
        public override string ToString()
        {
            // The core fields are always written, and any null field shows as nothing after its
            // label. Device ids go through GetDeviceIdsForPushMessage to cap their length.
            var stringBuilder = new StringBuilder(
                $"{nameof(BrowserNotificationMessage)} MessageType:{MessageId} " +
                $"Action:{ActionName} Message:{ActionMessage} " +
                $"Device:{DeviceName} Type:{DeviceTypeName} " +
                $"Protocol:{ProtocolName} PA:{ProtocolAdapterName} ProtocolInstance:{ProtocolInstanceName} " +
                $"DeviceIds:{GetDeviceIdsForPushMessage(DeviceIds)} GroupName:{GroupName} ReportName:{ReportName}) ErrorCode: {ErrorCode} ");

            // License figures are added only when a threshold is set. When LicenseThresholdLimit
            // is zero, ApprovedDeviceCount and TotalLicenseLimit stay out of the text even if they
            // are nonzero.
            if (LicenseThresholdLimit != 0)
            {
                stringBuilder.Append($"LicenseThresholdLimit: {LicenseThresholdLimit} ");
                stringBuilder.Append($"ApprovedDeviceCount: {ApprovedDeviceCount} ");
                stringBuilder.Append($"TotalLicenseLimit: {TotalLicenseLimit} ");
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Formats device ids for ToString. Null or empty input gives an empty string, up to five
        /// ids are comma-joined in full, and longer lists show the count plus the first three ids.
        /// </summary>
        private static string GetDeviceIdsForPushMessage(IEnumerable<int> deviceIdsEnumerable)
        {
            if (deviceIdsEnumerable == null)
            {
                return "";
            }

            // Materialized once so that Count and indexing below do not enumerate the source
            // again.
            var deviceIdsList = deviceIdsEnumerable.ToList();

            if (deviceIdsList.Count == 0)
            {
                return "";
            }

            // Example: ids 4, 9 and 12 give "4,9,12" with no spaces.
            if (deviceIdsList.Count <= 5)
            {
                return string.Join(",", deviceIdsList);
            }

            // At least six ids reach this line, so indexes 0 to 2 exist. Example: ids 1 through 7
            // give "(7 total) 1, 2, 3...".
            return $"({deviceIdsList.Count} total) {deviceIdsList[0]}, {deviceIdsList[1]}, {deviceIdsList[2]}...";
        }
    }
}
