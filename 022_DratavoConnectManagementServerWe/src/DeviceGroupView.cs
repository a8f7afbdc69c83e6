/*
 * Builds a serializable view of a device group and, recursively, of its whole parent chain. The
 * static factory passes the entity and an optional predicate to the protected constructor. The
 * constructor copies the scalar fields, asks the predicate whether the group's id is disabled,
 * then builds a view for group.Parent the same way until it reaches a group with no parent. Every
 * ancestor is evaluated with the same predicate.
 */
using System;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Newtonsoft.Json;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class DeviceGroupView
    {
        public DeviceGroupView() { }

        public static DeviceGroupView BuildDeviceGroupViewLazyLoadingVulnerable(
            DeviceGroup group,
            Predicate<int> isDisabledPredicate = null)
        {
            return new DeviceGroupView(group, isDisabledPredicate);
        }

        protected DeviceGroupView(
            DeviceGroup group,
            Predicate<int> isDisabledPredicate = null)
        {
            Id = group.Id;
            GroupName = group.GroupName;
            Description = group.Description;
            Tag = group.Tag;
            ParentId = group.ParentId;
            // With no predicate, Disabled stays null rather than false.
            Disabled = isDisabledPredicate?.Invoke(group.Id);
            // Each level reads group.Parent, so a group with three ancestors yields four nested
            // views, each with its own Disabled value.
            Parent = group.Parent == null ? null : new DeviceGroupView(group: group.Parent, isDisabledPredicate);
        }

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
        
        [Newtonsoft.Json.JsonProperty("parentId")]
        [System.Text.Json.Serialization.JsonPropertyName("parentId")]
        public int? ParentId { get; set; }
        
        [Newtonsoft.Json.JsonProperty("parent")]
        [System.Text.Json.Serialization.JsonPropertyName("parent")]
        public DeviceGroupView Parent { get; set; }
        
        [Newtonsoft.Json.JsonProperty("disabled")]
        [System.Text.Json.Serialization.JsonPropertyName("disabled")]
        public bool? Disabled { get; set; }

        public override string ToString()
        {
            // For example "5 - Sensors - disabled? True". When Disabled is null, the text after
            // "disabled? " is empty.
            return $"{Id} - {GroupName} - disabled? {Disabled}";
        }
    }
}
