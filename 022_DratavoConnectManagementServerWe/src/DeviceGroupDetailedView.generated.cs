/*
 * Carries the full description of one device group as a JSON payload. It covers the group's
 * identity and text fields, who created it and when, its parent link, the counts and names of its
 * subgroups and devices, and its stored property values. Every property has both a Newtonsoft.Json
 * JsonProperty and a System.Text.Json JsonPropertyName attribute with the same key, so either
 * serializer writes and reads the same camelCase names. The class holds no logic; its values are
 * set by whatever fills it.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.Connect.ManagementServer.WebEntities.StoredProperties;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class DeviceGroupDetailedView
    {
        /// <summary>
        /// Each key appears twice, once per serializer, so renaming one attribute without the other
        /// makes the two serializers disagree on the contract.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("id")]
        [System.Text.Json.Serialization.JsonPropertyName("id")]
        public int Id { get; set; }

        [Newtonsoft.Json.JsonProperty("groupName")]
        [System.Text.Json.Serialization.JsonPropertyName("groupName")]
        public string GroupName { get; set; }

        [Newtonsoft.Json.JsonProperty("description")]
        [System.Text.Json.Serialization.JsonPropertyName("description")]
        public string Description { get; set; }

        [Newtonsoft.Json.JsonProperty("tag")]
        [System.Text.Json.Serialization.JsonPropertyName("tag")]
        public string Tag { get; set; }

        /// <summary>
        /// DateTimeOffset keeps the offset in the serialized value, unlike a bare DateTime.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("creationDate")]
        [System.Text.Json.Serialization.JsonPropertyName("creationDate")]
        public System.DateTimeOffset CreationDate { get; set; }

        [Newtonsoft.Json.JsonProperty("createdBy")]
        [System.Text.Json.Serialization.JsonPropertyName("createdBy")]
        public string CreatedBy { get; set; }

        /// <summary>
        /// Nullable, so a group can be sent with parentId null. ParentName is a separate string and
        /// nothing here checks it against ParentId.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("parentId")]
        [System.Text.Json.Serialization.JsonPropertyName("parentId")]
        public int? ParentId { get; set; }

        [Newtonsoft.Json.JsonProperty("parentName")]
        [System.Text.Json.Serialization.JsonPropertyName("parentName")]
        public string ParentName { get; set; }

        [Newtonsoft.Json.JsonProperty("numberOfSubGroups")]
        [System.Text.Json.Serialization.JsonPropertyName("numberOfSubGroups")]
        public int NumberOfSubGroups { get; set; }

        [Newtonsoft.Json.JsonProperty("numberOfDevicesInGroup")]
        [System.Text.Json.Serialization.JsonPropertyName("numberOfDevicesInGroup")]
        public int NumberOfDevicesInGroup { get; set; }

        /// <summary>
        /// The JSON key is the singular "numberOfDevicesInSubGroup" while the property name is
        /// plural. Clients only see the key, so renaming the property does not change the wire
        /// format, but renaming the attribute does.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("numberOfDevicesInSubGroup")]
        [System.Text.Json.Serialization.JsonPropertyName("numberOfDevicesInSubGroup")]
        public int NumberOfDevicesInSubGroups { get; set; }

        [Newtonsoft.Json.JsonProperty("subGroupNames")]
        [System.Text.Json.Serialization.JsonPropertyName("subGroupNames")]
        public IEnumerable<string> SubGroupNames { get; set; }

        [Newtonsoft.Json.JsonProperty("uniqueDeviceTypeNamesInGroup")]
        [System.Text.Json.Serialization.JsonPropertyName("uniqueDeviceTypeNamesInGroup")]
        public IEnumerable<string> UniqueDeviceTypeNamesInGroup { get; set; }

        [Newtonsoft.Json.JsonProperty("uniqueDeviceTypeNamesInSubGroup")]
        [System.Text.Json.Serialization.JsonPropertyName("uniqueDeviceTypeNamesInSubGroup")]
        public IEnumerable<string> UniqueDeviceTypeNamesInSubGroup { get; set; }

        /// <summary>
        /// Read-only list typing means consumers of the view can index into it but cannot add to it
        /// through this interface.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("groupStoredPropertyValues")]
        [System.Text.Json.Serialization.JsonPropertyName("groupStoredPropertyValues")]
        public IReadOnlyList<StoredPropertyDeviceGroupValueDetailsView> GroupStoredPropertyValues { get; set; }
    }
}
