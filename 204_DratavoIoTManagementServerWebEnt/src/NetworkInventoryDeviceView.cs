/*
 * Presents one discovered network device as JSON, built either from an InventoryDevice or from
 * that device's entry in an inventory report (InventoryReportDevice). The report form chains to
 * the device form for the shared fields, then overwrites the id and adds the report times and the
 * seen flag. TypeMapping, built once in the static constructor, pairs view properties with the
 * entity member paths they come from, for both entity types.
 */
using System;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.IoT.Common.NetworkInventory;
using Dratavo.IoT.ManagementServer.DataStructures.Common;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.WebEntities
{
    public class NetworkInventoryDeviceView
    {
        /// <summary>
        /// Built once per process. The maps for InventoryReportDevice reach through its
        /// InventoryDevice, so the same view property resolves to a nested path for that type.
        /// </summary>
        public static readonly MappingInfoContainer TypeMapping;

        static NetworkInventoryDeviceView()
        {
            MappingInfoContainerBuilder builder = new MappingInfoContainerBuilder();
            var deviceMapping = builder.For<NetworkInventoryDeviceView, InventoryDevice>();
            // For InventoryDevice these two view properties are mapped: ProtocolAdapterName
            // through the device's ProtocolAdapter, and ManageableIn to ManagedIn.
            deviceMapping.AddMap(v => v.ProtocolAdapterName, m => m.ProtocolAdapter.Name);
            deviceMapping.AddMap(v => v.ManageableIn, m => m.ManagedIn);

            var reportDeviceMapping = builder.For<NetworkInventoryDeviceView, InventoryReportDevice>();
            reportDeviceMapping.AddMap(v => v.Ip, m => m.InventoryDevice.Ip);
            reportDeviceMapping.AddMap(v => v.MacAddress, m => m.InventoryDevice.MacAddress);
            reportDeviceMapping.AddMap(v => v.Manufacturer, m => m.InventoryDevice.Manufacturer);
            reportDeviceMapping.AddMap(v => v.ProtocolAdapterId, m => m.InventoryDevice.ProtocolAdapterId);
            reportDeviceMapping.AddMap(v => v.HostName, m => m.InventoryDevice.HostName);
            reportDeviceMapping.AddMap(v => v.DeviceName, m => m.InventoryDevice.DeviceName);
            reportDeviceMapping.AddMap(v => v.Model, m => m.InventoryDevice.Model);
            reportDeviceMapping.AddMap(v => v.DeviceId, m => m.InventoryDevice.DeviceId);
            reportDeviceMapping.AddMap(v => v.Description, m => m.InventoryDevice.Description);
            reportDeviceMapping.AddMap(v => v.FirstTimeAtThisIP, m => m.InventoryDevice.FirstTimeAtThisIP);
            reportDeviceMapping.AddMap(v => v.LastSeenTime, m => m.InventoryDevice.LastSeenTime);
            reportDeviceMapping.AddMap(v => v.FirstSeenTime, m => m.InventoryDevice.FirstSeenTime);
            reportDeviceMapping.AddMap(v => v.LastUpdatedTime, m => m.InventoryDevice.LastUpdatedTime);
            reportDeviceMapping.AddMap(v => v.ProtocolAdapterName, m => m.InventoryDevice.ProtocolAdapter.Name);
            reportDeviceMapping.AddMap(v => v.ManageableIn, m => m.InventoryDevice.ManagedIn);

            TypeMapping = builder.Build();
        }


        /// <summary>
        /// Defaults to true, so a view built from an InventoryDevice, or from a null report entry,
        /// reports the device as seen before; only the report constructor copies model.Seen.
        /// </summary>
        [JsonProperty("seenBefore")]
        [JsonPropertyName("seenBefore")]
        public bool SeenBefore { get; set; } = true;

        public NetworkInventoryDeviceView()
        {
        }

        /// <summary>
        /// A null model chains null into the device constructor, which leaves every field at its
        /// default.
        /// </summary>
        public NetworkInventoryDeviceView(InventoryReportDevice model, ProtocolAdapter protocolAdapter)
            : this(model?.InventoryDevice, protocolAdapter)
        {
            if (model == null)
            {
                return;
            }

            // Id is reset to the report entry's InventoryDeviceId, replacing the Id set by the
            // chained constructor.
            Id = model.InventoryDeviceId;
            InventoryReportId = model.InventoryReportId;
            LastTimeAtThisReport = model.LastTimeAtThisReport;
            // FirstTimeAtThisReport is taken from the report entry's FirstTimeAtThisIP.
            FirstTimeAtThisReport = model.FirstTimeAtThisIP;
            SeenBefore = model.Seen;
        }

        /// <summary>
        /// The adapter is passed separately from the device: its Id and Name fill the adapter
        /// fields, and a null adapter gives id 0 and a null name whatever the device holds.
        /// </summary>
        public NetworkInventoryDeviceView(InventoryDevice model, ProtocolAdapter protocolAdapter)
        {
            if (model == null)
            {
                return;
            }

            Id = model.Id;

            Ip = model.Ip;
            MacAddress = model.MacAddress;
            Manufacturer = model.Manufacturer;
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

        /// <summary>
        /// Stays 0 when the view is built from an InventoryDevice alone.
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

        /// <summary>
        /// Not nullable; the device constructor sets 0 when no adapter is given.
        /// </summary>
        [JsonProperty("protocolAdapterId")]
        [JsonPropertyName("protocolAdapterId")]
        public int ProtocolAdapterId { get; set; }

        [JsonProperty("protocolAdapterName")]
        [JsonPropertyName("protocolAdapterName")]
        public string ProtocolAdapterName { get; set; }

        /// <summary>
        /// Serialized as "hostname", all lower case, unlike the camel-case names of the other
        /// properties.
        /// </summary>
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
        /// Copied from the entity's ManagedIn; the JSON name keeps the view's spelling.
        /// </summary>
        [JsonProperty("manageableIn")]
        [JsonPropertyName("manageableIn")]
        public InventoryDeviceMangedIn ManageableIn { get; set; }
    }
}
