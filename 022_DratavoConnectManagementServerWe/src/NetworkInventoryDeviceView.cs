/*
 * Flattens an inventory device, either on its own or through an inventory report entry, into a
 * JSON view for the web layer. A static table records which model member each view property comes
 * from, for InventoryDevice and for InventoryReportDevice. The report constructor first runs the
 * device constructor on the report's InventoryDevice, then overwrites Id and adds the report
 * fields. Both constructors take the protocol adapter id and name from the separate
 * ProtocolAdapter argument, not from the model.
 */
using System;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.Connect.Common.NetworkInventory;
using Dratavo.Connect.ManagementServer.DataStructures.Common;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class NetworkInventoryDeviceView
    {
        /// <summary>
        /// Built once in the static constructor and shared by all instances.
        /// </summary>
        public static readonly MappingInfoContainer TypeMapping;

        static NetworkInventoryDeviceView()
        {
            // Each AddMap pairs a view property with its model expression. For
            // InventoryReportDevice, most paths go through the InventoryDevice navigation.
            var builder = new MappingInfoContainerBuilder();

            // Adapter mapping from InventoryDevice

            builder.For<NetworkInventoryDeviceView, InventoryDevice>()
                .AddMap(v => v.ProtocolAdapterName, m => m.ProtocolAdapter.Name)
                .AddMap(v => v.ManageableIn, m => m.ManagedIn);

            // Adapter mapping from InventoryReportDevice

            builder.For<NetworkInventoryDeviceView, InventoryReportDevice>()
                .AddMap(v => v.Ip, m => m.InventoryDevice.Ip)
                .AddMap(v => v.MacAddress, m => m.InventoryDevice.MacAddress)
                .AddMap(v => v.Manufacturer, m => m.InventoryDevice.Manufacturer)
                .AddMap(v => v.ProtocolAdapterId, m => m.InventoryDevice.ProtocolAdapterId)
                .AddMap(v => v.HostName, m => m.InventoryDevice.HostName)
                .AddMap(v => v.DeviceName, m => m.InventoryDevice.DeviceName)
                .AddMap(v => v.Model, m => m.InventoryDevice.Model)
                .AddMap(v => v.DeviceId, m => m.InventoryDevice.DeviceId)
                .AddMap(v => v.Description, m => m.InventoryDevice.Description)
                .AddMap(v => v.FirstTimeAtThisIP, m => m.InventoryDevice.FirstTimeAtThisIP)
                .AddMap(v => v.LastSeenTime, m => m.InventoryDevice.LastSeenTime)
                .AddMap(v => v.FirstSeenTime, m => m.InventoryDevice.FirstSeenTime)
                .AddMap(v => v.LastUpdatedTime, m => m.InventoryDevice.LastUpdatedTime)
                .AddMap(v => v.ProtocolAdapterName, m => m.InventoryDevice.ProtocolAdapter.Name)
                .AddMap(v => v.ManageableIn, m => m.InventoryDevice.ManagedIn);

            // Build turns the maps registered for both model types into the container kept in
            // TypeMapping.
            TypeMapping = builder.Build();
        }

        /// <summary>
        /// Leaves every property at its default, with SeenBefore true.
        /// </summary>
        public NetworkInventoryDeviceView()
        {
        }

        /// <summary>
        /// Passing model?.InventoryDevice lets a null report reach the chained constructor without
        /// throwing. A report whose InventoryDevice is null still gets its report fields below.
        /// </summary>
        public NetworkInventoryDeviceView(InventoryReportDevice model, ProtocolAdapter protocolAdapter)
            : this(model?.InventoryDevice, protocolAdapter)
        {
            if (model == null)
                return;
            // Id is set again from InventoryDeviceId, replacing the value the chained constructor
            // took from the device.
            Id = model.InventoryDeviceId;
            InventoryReportId = model.InventoryReportId;
            LastTimeAtThisReport = model.LastTimeAtThisReport;
            // Taken from the report entry's own FirstTimeAtThisIP, while the view's
            // FirstTimeAtThisIP keeps the device's value.
            FirstTimeAtThisReport = model.FirstTimeAtThisIP;
            // SeenBefore defaults to true and is changed only here, so views built from a bare
            // InventoryDevice show it as true.
            SeenBefore = model.Seen;
        }

        public NetworkInventoryDeviceView(InventoryDevice model, ProtocolAdapter protocolAdapter)
        {
            // A null device leaves every property at its default: Id null, ProtocolAdapterId 0 and
            // SeenBefore true.
            if (model == null)
                return;
            Id = model.Id;
            Ip = model.Ip;
            MacAddress = model.MacAddress;
            Manufacturer = model.Manufacturer;
            // A null adapter gives ProtocolAdapterId 0 and a null name. The InventoryReportDevice
            // mapping instead points ProtocolAdapterId at the device's own ProtocolAdapterId.
            ProtocolAdapterId = protocolAdapter?.Id ?? 0;
            ProtocolAdapterName = protocolAdapter?.Name;
            HostName = model.HostName;
            DeviceName = model.DeviceName;
            Model = model.Model;
            DeviceId = model.DeviceId;
            Description = model.Description;
            LastSeenTime = model.LastSeenTime;
            FirstSeenTime = model.FirstSeenTime;
            LastUpdatedTime = model.LastUpdatedTime;
            FirstTimeAtThisIP = model.FirstTimeAtThisIP;
            ManageableIn = model.ManagedIn;
        }

        [JsonProperty("id")]
        [JsonPropertyName("id")]
        public int? Id { get; set; }

        [JsonProperty("seenBefore")]
        [JsonPropertyName("seenBefore")]
        public bool SeenBefore { get; set; } = true;

        /// <summary>
        /// This is 0 when the view is built from an InventoryDevice alone, since only the report
        /// constructor sets it.
        /// </summary>
        [JsonProperty("inventoryReportId")]
        [JsonPropertyName("inventoryReportId")]
        public int InventoryReportId { get; set; }

        [JsonProperty("ip")]
        [JsonPropertyName("ip")]
        public string Ip { get; set; }

        [JsonProperty("manufacturer")]
        [JsonPropertyName("manufacturer")]
        public string Manufacturer { get; set; }

        [JsonProperty("macAddress")]
        [JsonPropertyName("macAddress")]
        public string MacAddress { get; set; }

        [JsonProperty("protocolAdapterId")]
        [JsonPropertyName("protocolAdapterId")]
        public int ProtocolAdapterId { get; set; }

        [JsonProperty("protocolAdapterName")]
        [JsonPropertyName("protocolAdapterName")]
        public string ProtocolAdapterName { get; set; }

        [JsonProperty("hostname")]
        [JsonPropertyName("hostname")]
        public string HostName { get; set; }

        [JsonProperty("description")]
        [JsonPropertyName("description")]
        public string Description { get; set; }

        [JsonProperty("model")]
        [JsonPropertyName("model")]
        public string Model { get; set; }

        [JsonProperty("deviceName")]
        [JsonPropertyName("deviceName")]
        public string DeviceName { get; set; }

        [JsonProperty("deviceId")]
        [JsonPropertyName("deviceId")]
        public int? DeviceId { get; set; }
        [JsonProperty("lastSeenTime")]
        [JsonPropertyName("lastSeenTime")]
        public DateTimeOffset? LastSeenTime { get; set; }

        [JsonProperty("firstSeenTime")]
        [JsonPropertyName("firstSeenTime")]
        public DateTimeOffset? FirstSeenTime { get; set; }

        [JsonProperty("firstTimeAtThisIP")]
        [JsonPropertyName("firstTimeAtThisIP")]
        public DateTimeOffset? FirstTimeAtThisIP { get; set; }

        [JsonProperty("lastUpdatedTime")]
        [JsonPropertyName("lastUpdatedTime")]
        public DateTimeOffset? LastUpdatedTime { get; set; }

        [JsonProperty("lastTimeAtThisReport")]
        [JsonPropertyName("lastTimeAtThisReport")]
        public DateTimeOffset? LastTimeAtThisReport { get; set; }

        [JsonProperty("firstTimeAtThisReport")]
        [JsonPropertyName("firstTimeAtThisReport")]
        public DateTimeOffset? FirstTimeAtThisReport { get; set; }

        /// <summary>
        /// Copied from the model's ManagedIn and serialized under the name manageableIn.
        /// </summary>
        [JsonProperty("manageableIn")]
        [JsonPropertyName("manageableIn")]
        public InventoryDeviceMangedIn ManageableIn { get; set; }
    }
}
