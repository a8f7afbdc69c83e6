/*
 * A serializable description of a discovered device, with identical JSON names under Newtonsoft
 * and System.Text.Json. The second constructor copies identity and status from the device, and
 * takes the protocol names from the protocol objects. The type fields are filled only when a
 * device type is supplied. The network and identity fields stay null until AssignSemanticProperty
 * is called on the built instance. The parameterless constructor lets either serializer create an
 * empty instance and fill it through the setters.
 */
using Newtonsoft.Json;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using System;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class UnapprovedDeviceView
    {
        /// <summary>
        /// Starts as true and changes only when the constructor receives a device type, so a device
        /// with no type serializes as licensed.
        /// </summary>
        [JsonProperty("isLicensed")]
        [System.Text.Json.Serialization.JsonPropertyName("isLicensed")]
        public bool IsLicensed { get; set; } = true;

        public UnapprovedDeviceView()
        {
        }

        /// <summary>
        /// device and protocol are read directly, so a null for either throws
        /// NullReferenceException; the adapter and instance are passed to the Device helpers
        /// without a null check here.
        /// </summary>
        public UnapprovedDeviceView(IDevice device, DeviceType deviceType, ProtocolAdapter protocolAdapter, ProtocolInstance protocolInstance, ProtocolDefinition protocol)
        {
            Id = device.Id;
            Name = device.Name;
            DiscoverDate = device.DiscoverDate;
            Approved = device.Approved;
            Deleted = device.Deleted;

            // The instance name comes from the Device helper; the adapter name also receives the
            // instance.
            ProtocolInstanceName = Device.GetProtocolInstanceName(protocolInstance);
            ProtocolAdapterName = Device.GetProtocolAdapterName(protocolAdapter, protocolInstance);
            ProtocolName = protocol.Name;

            // With no device type, DeviceTypeName stays null, DeactivatedType stays null and
            // IsLicensed stays at its default of true.
            if (deviceType != null)
            {
                DeviceTypeName = deviceType.Name;
                DeactivatedType = deviceType.Deactivated;
                // Replaces the default true with the result computed for this type.
                IsLicensed = deviceType.IsLicensedDeviceType();
            }
        }

        [JsonProperty("id")]
        [System.Text.Json.Serialization.JsonPropertyName("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        [System.Text.Json.Serialization.JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonProperty("deviceTypeName")]
        [System.Text.Json.Serialization.JsonPropertyName("deviceTypeName")]
        public string DeviceTypeName { get; set; }

        [JsonProperty("discoverDate")]
        [System.Text.Json.Serialization.JsonPropertyName("discoverDate")]
        public DateTimeOffset DiscoverDate { get; set; }

        [JsonProperty("approved")]
        [System.Text.Json.Serialization.JsonPropertyName("approved")]
        public bool Approved { get; set; }

        [JsonProperty("deleted")]
        [System.Text.Json.Serialization.JsonPropertyName("deleted")]
        public bool Deleted { get; set; }

        [JsonProperty("protocolInstanceName")]
        [System.Text.Json.Serialization.JsonPropertyName("protocolInstanceName")]
        public string ProtocolInstanceName { get; set; }

        [JsonProperty("protocolAdapterName")]
        [System.Text.Json.Serialization.JsonPropertyName("protocolAdapterName")]
        public string ProtocolAdapterName { get; set; }

        [JsonProperty("protocolName")]
        [System.Text.Json.Serialization.JsonPropertyName("protocolName")]
        public string ProtocolName { get; set; }

        /// <summary>
        /// Nullable so that JSON can show null for an unknown type, separately from true or false
        /// for a known one.
        /// </summary>
        [JsonProperty("deactivatedType")]
        [System.Text.Json.Serialization.JsonPropertyName("deactivatedType")]
        public bool? DeactivatedType { get; set; } = null;

        [JsonProperty("fqdn")]
        [System.Text.Json.Serialization.JsonPropertyName("fqdn")]
        public string Fqdn { get; set; }

        [JsonProperty("ipAddress")]
        [System.Text.Json.Serialization.JsonPropertyName("ipAddress")]
        public string IpAddress { get; set; }

        [JsonProperty("macAddress")]
        [System.Text.Json.Serialization.JsonPropertyName("macAddress")]
        public string MacAddress { get; set; }

        [JsonProperty("serialNumber")]
        [System.Text.Json.Serialization.JsonPropertyName("serialNumber")]
        public string SerialNumber { get; set; }


        /// <summary>
        /// Called after construction to fill the four network and identity fields together; each
        /// one is overwritten, including with null.
        /// </summary>
        public void AssignSemanticProperty(string fqdn, string ipAddress, string macAddress, string serialNumber)
        {
            Fqdn = fqdn;
            IpAddress = ipAddress;
            MacAddress = macAddress;
            SerialNumber = serialNumber;
        }
    }
}
