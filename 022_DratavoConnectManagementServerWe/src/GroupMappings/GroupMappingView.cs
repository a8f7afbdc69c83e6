/*
 * Flattens a property-based group mapping and its device types into a serializable view with
 * camelCase names under both Newtonsoft.Json and System.Text.Json. The parameterized constructor
 * copies the mapping's scalar fields and pulls the target group's id and name out of its nested
 * object. It also resolves the creator to a user name, projects the device types into parallel id
 * and name lists, and turns each custom attribute into a GroupMappingProperty entry. Group paths,
 * source group names and the two flags are not set here and stay at their defaults.
 */
using Newtonsoft.Json;
using Dratavo.Connect.ManagementServer.DataStructures;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities.GroupMappings
{
	public class GroupMappingView
	{
		#region Default Constructor w/ Parameterized constructor
		/// <summary>
		/// Used when the view is built from JSON or filled in by hand; Property then starts as
		/// IpRange and GroupMappingPropertyList as an empty list.
		/// </summary>
		public GroupMappingView()
		{
		}

		public GroupMappingView(PropertyBasedGroupMaping propertyBasedGroupMapping, IEnumerable<DeviceType> deviceTypes)
		{
			Id = propertyBasedGroupMapping.Id;
			Name = propertyBasedGroupMapping.Name;
			Property = propertyBasedGroupMapping.MappingProperty;
			IpAddressFrom = propertyBasedGroupMapping.IpAddressFrom;
			IpAddressTo = propertyBasedGroupMapping.IpAddressTo;
			IpAddressMask = propertyBasedGroupMapping.IpAddressMask;
			FqdnMatch = propertyBasedGroupMapping.FqdnMatch;
			// TargetGroup is dereferenced without a check, so the mapping must have its target
			// group loaded.
			TargetGroupId = propertyBasedGroupMapping.TargetGroup.Id;
			TargetGroupName = propertyBasedGroupMapping.TargetGroup.GroupName;
			SourceGroupIds = propertyBasedGroupMapping.SourceGroupIds;
			CreationDate = propertyBasedGroupMapping.CreationDate;
			CreatedBy = propertyBasedGroupMapping.CreatedByUser.GetUserName();
			IsEnabled = propertyBasedGroupMapping.IsEnabled;
			Manufacturer = propertyBasedGroupMapping.Manufacturer;
			Model = propertyBasedGroupMapping.Model;
			AutoNameTemplate = propertyBasedGroupMapping.AutoNameTemplate;               
			// With a null deviceTypes, DeviceTypeIds and DeviceTypeNames both stay null rather
			// than empty. Otherwise both lists are projected from the same sequence in the same
			// order, so index i of each describes one device type.
			if (deviceTypes != null)
			{
				DeviceTypeIds = deviceTypes.Select(x => x.Id).ToList();
				DeviceTypeNames = deviceTypes.Select(x => x.Name).ToList();
			}  
			var customAttributes = propertyBasedGroupMapping.GroupMappingsCustomAttributes;
			// A null or empty attribute collection adds nothing, leaving the empty list set by the
			// property initializer.
			if (customAttributes != null && customAttributes.Any())
			{
				foreach (var attribute in customAttributes)
				{
					// Each attribute becomes one entry built from its stored property id,
					// attribute id, stored property name and value; StoredPropertyId is read
					// through .Value and StoredProperty is dereferenced, so both need to be
					// present.
					GroupMappingPropertyList.Add(new GroupMappingProperty(attribute.StoredPropertyId.Value, attribute.AttributeId, attribute.StoredProperty.Name, attribute.AttributeValue));
				}
			}
		}
		#endregion

		#region Json String Properties     
		[JsonProperty("id")]
		[System.Text.Json.Serialization.JsonPropertyName("id")]
		public int Id { get; set; }

		[JsonProperty("name")]
		[System.Text.Json.Serialization.JsonPropertyName("name")]
		public string Name { get; set; }

		/// <summary>
		/// The IpRange default holds only for views made by the parameterless constructor or
		/// deserialized without a "property" key; the mapping constructor overwrites it.
		/// </summary>
		[JsonProperty("property")]
		[System.Text.Json.Serialization.JsonPropertyName("property")]
		public MappingProperty Property { get; set; } = MappingProperty.IpRange;

		[JsonProperty("ipAddressFrom")]
		[System.Text.Json.Serialization.JsonPropertyName("ipAddressFrom")]
		public string IpAddressFrom { get; set; }

		[JsonProperty("ipAddressTo")]
		[System.Text.Json.Serialization.JsonPropertyName("ipAddressTo")]
		public string IpAddressTo { get; set; }

		[JsonProperty("ipAddressMask")]
		[System.Text.Json.Serialization.JsonPropertyName("ipAddressMask")]
		public string IpAddressMask { get; set; }

		/// <summary>
		/// Initialized to an empty list so the mapping constructor can Add to it directly.
		/// </summary>
		[JsonProperty("groupMappingPropertyList")]
		[System.Text.Json.Serialization.JsonPropertyName("groupMappingPropertyList")]
		public List<GroupMappingProperty> GroupMappingPropertyList { get; set; } = new List<GroupMappingProperty>();

		[JsonProperty("fqdnMatch")]
		[System.Text.Json.Serialization.JsonPropertyName("fqdnMatch")]
		public string FqdnMatch { get; set; }

		[JsonProperty("deviceTypeIds")]
		[System.Text.Json.Serialization.JsonPropertyName("deviceTypeIds")]
		public List<int> DeviceTypeIds { get; set; }

		[JsonProperty("deviceTypeNames")]
		[System.Text.Json.Serialization.JsonPropertyName("deviceTypeNames")]
		public List<string> DeviceTypeNames { get; set; }

		[JsonProperty("targetGroupId")]
		[System.Text.Json.Serialization.JsonPropertyName("targetGroupId")]
		public int TargetGroupId { get; set; }

		[JsonProperty("sourceGroupIds")]
		[System.Text.Json.Serialization.JsonPropertyName("sourceGroupIds")]
		public List<int> SourceGroupIds { get; set; }

		/// <summary>
		/// Not filled by the mapping constructor; it stays null unless a caller sets it, as do
		/// SourceGroupPaths and TargetGroupPath.
		/// </summary>
		[JsonProperty("sourceGroupNames")]
		[System.Text.Json.Serialization.JsonPropertyName("sourceGroupNames")]
		public List<string> SourceGroupNames { get; set; }

		[JsonProperty("sourceGroupPaths")]
		[System.Text.Json.Serialization.JsonPropertyName("sourceGroupPaths")]
		public List<List<string>> SourceGroupPaths { get; set; }

		[JsonProperty("targetGroupName")]
		[System.Text.Json.Serialization.JsonPropertyName("targetGroupName")]
		public string TargetGroupName { get; set; }

		[JsonProperty("targetGroupPath")]
		[System.Text.Json.Serialization.JsonPropertyName("targetGroupPath")]
		public List<string> TargetGroupPath { get; set; }

		[JsonProperty("creationDate")]
		[System.Text.Json.Serialization.JsonPropertyName("creationDate")]
		public DateTimeOffset CreationDate { get; set; }

		[JsonProperty("createdBy")]
		[System.Text.Json.Serialization.JsonPropertyName("createdBy")]
		public string CreatedBy { get; set; }

		[JsonProperty("isEnabled")]
		[System.Text.Json.Serialization.JsonPropertyName("isEnabled")]
		public bool IsEnabled { get; set; }

		[JsonProperty("model")]
		[System.Text.Json.Serialization.JsonPropertyName("model")]
		public string Model { get; set; }

		[JsonProperty("manufacturer")]
		[System.Text.Json.Serialization.JsonPropertyName("manufacturer")]
		public string Manufacturer { get; set; }

		[JsonProperty("sortOnCustomAttributes")]
		[System.Text.Json.Serialization.JsonPropertyName("sortOnCustomAttributes")]
		public bool SortOnCustomAttributes { get; set; }

		/// <summary>
		/// Nullable, so "not set" (null) is distinct from false; the mapping constructor leaves it
		/// null.
		/// </summary>
		[JsonProperty("readonly")]
		[System.Text.Json.Serialization.JsonPropertyName("readonly")]
		public bool? Readonly { get; set; }

		[JsonProperty("autoNameTemplate")]
		[System.Text.Json.Serialization.JsonPropertyName("autoNameTemplate")]
		public string AutoNameTemplate { get; set; }

		#endregion
	}
}
