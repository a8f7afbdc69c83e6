namespace Dratavo.Connect.ManagementServer.WebEntities
{
    using System;
    using Newtonsoft.Json;
    using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
    using System.Text.Json.Serialization;

    /// <summary>
    /// License details for the web interface. The approved device count comes from the caller, not
    /// from the license record.
    /// </summary>
    public class LicenseView
    {
        public LicenseView(){ }

        /// <summary>
        /// approvedDeviceCount is copied as given. Nothing here compares it with DeviceLimit.
        /// </summary>
        public LicenseView(License license, int approvedDeviceCount)
        {
            Id = license.Id;
            LicenseId = license.LicenseId;
            Key = license.Key;
            Type = license.Type;
            Status = license.Status;
            ActivationId = license.ActivationId;
            StartDate = license.StartDate;
            EndDate = license.EndDate;
            UpdateDate = license.UpdateDate;
            Enabled = license.Enabled;
            DeviceLimit = license.DeviceLimit;
            NextCheck = license.NextCheck;
            // Set last and taken from the parameter. All other fields mirror the license one to
            // one.
            ApprovedDeviceCount = approvedDeviceCount;
        }

        /// <summary>
        /// Gets or sets the LicenseId.
        /// </summary>
        /// <value>LicenseId.</value>
        [JsonProperty("licenseId")]
        [JsonPropertyName("licenseId")]
        public long LicenseId { get; set; }

        /// <summary>
        /// Gets or sets the Key.
        /// </summary>
        /// <value>Key.</value>
        [JsonProperty("key")]
        [JsonPropertyName("key")]
        public string Key { get; set; }

        /// <summary>
        /// Gets or sets the Type.
        /// </summary>
        /// <value>Type.</value>
        [JsonProperty("type")]
        [JsonPropertyName("type")]
        public LicenseType Type { get; set; }

        /// <summary>
        /// Gets or sets the Status.
        /// </summary>
        /// <value>Status.</value>
        [JsonProperty("status")]
        [JsonPropertyName("status")]
        public LicenseStatus Status { get; set; }

        /// <summary>
        /// Gets or sets the ActivationId.
        /// </summary>
        /// <value>ActivationId.</value>
        [JsonProperty("activationId")]
        [JsonPropertyName("activationId")]
        public long ActivationId { get; set; }

        /// <summary>
        /// Gets or sets the StartDate.
        /// </summary>
        /// <value>StartDate.</value>
        [JsonProperty("startDate")]
        [JsonPropertyName("startDate")]
        public DateTimeOffset? StartDate { get; set; }

        /// <summary>
        /// Gets or sets the EndDate.
        /// </summary>
        /// <value>EndDate.</value>
        [JsonProperty("endDate")]
        [JsonPropertyName("endDate")]
        public DateTimeOffset? EndDate { get; set; }

        /// <summary>
        /// Gets or sets the UpdateDate.
        /// </summary>
        /// <value>UpdateDate.</value>
        [JsonProperty("updateDate")]
        [JsonPropertyName("updateDate")]
        public DateTimeOffset? UpdateDate { get; set; }

        /// <summary>
        /// Gets or sets the Enabled.
        /// </summary>
        /// <value>Enabled.</value>
        [JsonProperty("enabled")]
        [JsonPropertyName("enabled")]
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets the DeviceLimit.
        /// </summary>
        /// <value>DeviceLimit.</value>
        [JsonProperty("deviceLimit")]
        [JsonPropertyName("deviceLimit")]
        public int DeviceLimit { get; set; }

        /// <summary>
        /// Gets or sets the NextCheck.
        /// </summary>
        /// <value>NextCheck.</value>
        [JsonProperty("nextCheck")]
        [JsonPropertyName("nextCheck")]
        public DateTimeOffset NextCheck { get; set; }

        /// <summary>
        /// Gets or sets the InternalID.
        /// </summary>
        /// <value>InternalID.</value>
        [JsonProperty("id")]
        [JsonPropertyName("id")]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the approved device count for this license.
        /// </summary>
        /// <value>ApprovedDeviceCount.</value>
        [JsonProperty("approvedDeviceCount")]
        [JsonPropertyName("approvedDeviceCount")]
        public int ApprovedDeviceCount { get; set; }
    }
}
