/*
 * Describes one push notification for the browser: a message kind plus action, device, protocol,
 * report, license and import details. Each field is serialized under the same camelCase key by
 * Newtonsoft.Json and System.Text.Json, and most references and nullable values may be left null.
 * ToString turns the message into a one-line text summary. It shortens long device ID lists
 * through GetDeviceIdsForPushMessage and adds license counts only when a threshold is set.
 */
using System.Text.Json.Serialization;
using System.Text;
using System.Collections.Generic;
using Newtonsoft.Json;
using System;

namespace Dratavo.IoT.ManagementServer.WebEntities
{
    public class BrowserNotificationMessage
    {
        /// <summary>
        /// Nullable, so a message can omit its kind; ToString then prints an empty MessageType.
        /// </summary>
        [JsonProperty("messageId")]
        [JsonPropertyName("messageId")]
        public BrowserNotificationType? MessageId { get; set; }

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

        [JsonProperty("errorCode")]
        [JsonPropertyName("errorCode")]
        public int? ErrorCode { get; set; }

        [JsonProperty("deviceIds")]
        [JsonPropertyName("deviceIds")]
        public List<int> DeviceIds { get; set; }

        [JsonProperty("isTriggeredByRule")]
        [JsonPropertyName("isTriggeredByRule")]
        public bool IsTriggeredByRule { get; set; }

        /// <summary>
        /// Zero means no license information. ToString then leaves out this value,
        /// ApprovedDeviceCount and TotalLicenseLimit, even if those two are non-zero.
        /// </summary>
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
        /// Serialized under the singular key deviceTypeId although it holds a list, so JSON readers
        /// must use that key.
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
        public DateTimeOffset? ReportPreviousSearchTime { get; set; }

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
        public List<int> AffectedUserIds { get; set; }

        [JsonProperty("propertyIds")]
        [JsonPropertyName("propertyIds")]
        public List<string> PropertyIds { get; set; }

        public override string ToString()
        {
            // Each segment is a space, a label and the value. Null strings and empty nullables
            // interpolate as nothing, so a message with only ActionName Reboot still lists every
            // label, as in BrowserNotificationMessage MessageType: Action:Reboot Message: and so
            // on. Fields such as TransactionId, ReportId and the import counts appear only in the
            // JSON, not here.
            var sb = new StringBuilder($"{nameof(BrowserNotificationMessage)}" +
                $" MessageType:{MessageId}" +
                $" Action:{ActionName}" +
                $" Message:{ActionMessage}" +
                $" Device:{DeviceName}" +
                $" Type:{DeviceTypeName}" +
                $" Protocol:{ProtocolName}" +
                $" PA:{ProtocolAdapterName}" +
                $" ProtocolInstance:{ProtocolInstanceName}" +
                $" DeviceIds:{GetDeviceIdsForPushMessage(DeviceIds)}" +
                $" GroupName:{GroupName}" +
                $" ReportName:{ReportName})" +
                $" ErrorCode: {ErrorCode} ");

            // The three license values are appended together, each followed by a space, only when
            // a threshold is present.
            if (LicenseThresholdLimit != 0)
            {
                sb.Append($"LicenseThresholdLimit: {LicenseThresholdLimit} ");
                sb.Append($"ApprovedDeviceCount: {ApprovedDeviceCount} ");
                sb.Append($"TotalLicenseLimit: {TotalLicenseLimit} ");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Shortens a device ID list for the summary. Null or empty gives an empty string, up to
        /// five IDs are joined with commas and no spaces, and longer lists give the count and the
        /// first three. Example: 4 and 8 give 4,8, while IDs 1 to 7 give (7 total) 1, 2, 3...
        /// </summary>
        private static string GetDeviceIdsForPushMessage(List<int> deviceIds)
        {
            if (deviceIds == null || deviceIds.Count == 0)
            {
                return string.Empty;
            }
            // Exactly five IDs are still listed in full; truncation starts at six.
            if (deviceIds.Count <= 5)
            {
                return String.Join(",", deviceIds);
            }
            // Indexes 0 to 2 exist because this line is reached only with six or more IDs.
            return $"({deviceIds.Count} total) {deviceIds[0]}, {deviceIds[1]}, {deviceIds[2]}...";
        }
    }
}
