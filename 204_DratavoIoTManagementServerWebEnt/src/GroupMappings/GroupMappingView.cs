/*
 * Holds a property-based group mapping: its matching criteria (device name, IP range or mask,
 * FQDN, model, manufacturer, device types, custom attributes), its target and source groups, and
 * its audit fields. The parameterless constructor serves deserializers. The second constructor
 * builds the view from a PropertyBasedGroupMaping and its device types: it copies scalar fields,
 * flattens the device types into parallel id and name lists, and turns each custom attribute into
 * a GroupMappingProperty. Source group names and paths, the target path, SortOnCustomAttributes
 * and Readonly are not filled by that constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.IoT.ManagementServer.DataStructures.Settings;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.WebEntities.GroupMappings
{
    public class GroupMappingView
    {
        [JsonProperty("id")]
        [JsonPropertyName("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        [JsonPropertyName("name")]
        public string Name { get; set; }

        /// <summary>
        /// Defaults to DeviceName, so a body that omits "property" deserializes with DeviceName
        /// rather than default(MappingProperty).
        /// </summary>
        [JsonProperty("property")]
        [JsonPropertyName("property")]
        public MappingProperty Property { get; set; } = MappingProperty.DeviceName;

        [JsonProperty("ipAddressFrom")]
        [JsonPropertyName("ipAddressFrom")]
        public string IpAddressFrom { get; set; }

        [JsonProperty("ipAddressTo")]
        [JsonPropertyName("ipAddressTo")]
        public string IpAddressTo { get; set; }

        [JsonProperty("ipAddressMask")]
        [JsonPropertyName("ipAddressMask")]
        public string IpAddressMask { get; set; }

        [JsonProperty("fqdnMatch")]
        [JsonPropertyName("fqdnMatch")]
        public string FqdnMatch { get; set; }

        [JsonProperty("deviceTypeIds")]
        [JsonPropertyName("deviceTypeIds")]
        public List<int> DeviceTypeIds { get; set; }

        /// <summary>
        /// When the mapping constructor fills it, this list is index-aligned with DeviceTypeIds,
        /// because both are projected from the same sequence in the same order.
        /// </summary>
        [JsonProperty("deviceTypeNames")]
        [JsonPropertyName("deviceTypeNames")]
        public List<string> DeviceTypeNames { get; set; }

        [JsonProperty("targetGroupId")]
        [JsonPropertyName("targetGroupId")]
        public int TargetGroupId { get; set; }

        [JsonProperty("sourceGroupIds")]
        [JsonPropertyName("sourceGroupIds")]
        public List<int> SourceGroupIds { get; set; }

        [JsonProperty("sourceGroupNames")]
        [JsonPropertyName("sourceGroupNames")]
        public List<string> SourceGroupNames { get; set; }

        [JsonProperty("sourceGroupPaths")]
        [JsonPropertyName("sourceGroupPaths")]
        public List<List<string>> SourceGroupPaths { get; set; }

        [JsonProperty("targetGroupName")]
        [JsonPropertyName("targetGroupName")]
        public string TargetGroupName { get; set; }

        [JsonProperty("targetGroupPath")]
        [JsonPropertyName("targetGroupPath")]
        public List<string> TargetGroupPath { get; set; }

        [JsonProperty("creationDate")]
        [JsonPropertyName("creationDate")]
        public DateTimeOffset CreationDate { get; set; }

        [JsonProperty("createdBy")]
        [JsonPropertyName("createdBy")]
        public string CreatedBy { get; set; }

        [JsonProperty("isEnabled")]
        [JsonPropertyName("isEnabled")]
        public bool IsEnabled { get; set; }

        [JsonProperty("model")]
        [JsonPropertyName("model")]
        public string Model { get; set; }

        [JsonProperty("manufacturer")]
        [JsonPropertyName("manufacturer")]
        public string Manufacturer { get; set; }

        /// <summary>
        /// Created eagerly so the mapping constructor can append without a null check; an instance
        /// with no attributes serializes it as an empty array.
        /// </summary>
        [JsonProperty("groupMappingPropertyList")]
        [JsonPropertyName("groupMappingPropertyList")]
        public List<GroupMappingProperty> GroupMappingPropertyList { get; set; } = new List<GroupMappingProperty>();

        [JsonProperty("sortOnCustomAttributes")]
        [JsonPropertyName("sortOnCustomAttributes")]
        public bool SortOnCustomAttributes { get; set; }

        /// <summary>
        /// Nullable and never assigned by either constructor, so it stays null unless a caller or
        /// payload sets it.
        /// </summary>
        [JsonProperty("readonly")]
        [JsonPropertyName("readonly")]
        public bool? Readonly { get; set; }

        [JsonProperty("autoNameTemplate")]
        [JsonPropertyName("autoNameTemplate")]
        public string AutoNameTemplate { get; set; }

        /// <summary>
        /// Used by deserializers; leaves every field at its initializer or default, such as
        /// Property = DeviceName and an empty GroupMappingPropertyList.
        /// </summary>
        public GroupMappingView()
        {
        }

        /// <summary>
        /// Requires TargetGroup and CreatedByUser on the mapping to be non-null, because both are
        /// dereferenced directly and a null throws NullReferenceException partway through
        /// construction.
        /// </summary>
        public GroupMappingView(PropertyBasedGroupMaping propertyBasedGroupMapping, IEnumerable<DeviceType> deviceTypes)
        {
            Id = propertyBasedGroupMapping.Id;
            Name = propertyBasedGroupMapping.Name;
            Property = propertyBasedGroupMapping.MappingProperty;
            IpAddressFrom = propertyBasedGroupMapping.IpAddressFrom;
            IpAddressTo = propertyBasedGroupMapping.IpAddressTo;
            IpAddressMask = propertyBasedGroupMapping.IpAddressMask;
            FqdnMatch = propertyBasedGroupMapping.FqdnMatch;
            TargetGroupId = propertyBasedGroupMapping.TargetGroup.Id;
            TargetGroupName = propertyBasedGroupMapping.TargetGroup.GroupName;
            SourceGroupIds = propertyBasedGroupMapping.SourceGroupIds;
            CreationDate = propertyBasedGroupMapping.CreationDate;
            CreatedBy = propertyBasedGroupMapping.CreatedByUser.GetUserName();
            IsEnabled = propertyBasedGroupMapping.IsEnabled;
            Manufacturer = propertyBasedGroupMapping.Manufacturer;
            Model = propertyBasedGroupMapping.Model;
            AutoNameTemplate = propertyBasedGroupMapping.AutoNameTemplate;

            // A null deviceTypes leaves both lists null; an empty sequence gives two empty lists.
            // For types with ids 3 and 7 named "A" and "B", DeviceTypeIds becomes [3, 7] and
            // DeviceTypeNames becomes ["A", "B"]. The sequence is enumerated twice.
            if (deviceTypes != null)
            {
                DeviceTypeIds = deviceTypes.Select(x => x.Id).ToList();
                DeviceTypeNames = deviceTypes.Select(x => x.Name).ToList();
            }

            var propertyBasedGroupMapingCustomAttribute = propertyBasedGroupMapping.GroupMappingsCustomAttributes;
            // Skipped when the collection is null or empty, leaving the empty list from the
            // initializer.
            if (propertyBasedGroupMapingCustomAttribute != null && propertyBasedGroupMapingCustomAttribute.Any())
            {
                foreach (var item in propertyBasedGroupMapingCustomAttribute)
                {
                    // StoredPropertyId is read through .Value and StoredProperty is dereferenced
                    // for its Name, so either one missing aborts building the whole view. The
                    // arguments are positional: stored property id, attribute id, property name,
                    // value.
                    GroupMappingPropertyList.Add(
                        new GroupMappingProperty(item.StoredPropertyId.Value,
                            item.AttributeId,
                            item.StoredProperty.Name,
                            item.AttributeValue));
                }
            }
        }
    }
}
