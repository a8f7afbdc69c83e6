using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.DataStructures.Settings
{
    /// <summary>
    /// Property-based group mapping of dbo.PropertyBasedGroupMapings (columns as in
    /// TblPropertyBasedGroupMapings).
    /// </summary>
    public class PropertyBasedGroupMaping : IDatabaseEntity
    {
        public int Id { get; set; }

        public string? Name { get; set; }

        public MappingProperty MappingProperty { get; set; }

        public string? IpAddressFrom { get; set; }

        public string? IpAddressTo { get; set; }

        public string? IpAddressMask { get; set; }

        public string? FqdnMatch { get; set; }

        public int TargetGroupId { get; set; }

        public virtual DeviceGroup TargetGroup { get; set; } = null!;

        /// <summary>
        /// The SourceGroupIdsString setter replaces this list instance, so a reference held to the
        /// old list does not see later loads.
        /// </summary>
        public List<int> SourceGroupIds { get; set; } = new();

        /// <summary>
        /// Stored form of SourceGroupIds, comma separated.
        /// </summary>
        public string? SourceGroupIdsString
        {
            // Null only when the list is null. An empty list gives "", which the setter reads back
            // as an empty list. Example: [3, 17] is stored as "3,17".
            get => SourceGroupIds == null ? null : string.Join(",", SourceGroupIds);
            // Null or empty text gives a new empty list. int.Parse throws FormatException for any
            // part that is not a number, including the blank part in "3,,17" or after a trailing
            // comma. Spaces, as in "3, 17", still parse.
            set => SourceGroupIds = string.IsNullOrEmpty(value) ? new() : value.Split(',').Select(int.Parse).ToList();
        }

        public bool IsEnabled { get; set; }

        public DateTimeOffset CreationDate { get; set; }

        public int CreatedByUserId { get; set; }

        public virtual SecurityUser CreatedByUser { get; set; } = null!;

        public string? Model { get; set; }

        public string? Manufacturer { get; set; }

        public string? AutoNameTemplate { get; set; }

        public virtual ICollection<GroupMappingsCustomAttribute> GroupMappingsCustomAttributes { get; set; } = new List<GroupMappingsCustomAttribute>();

        public virtual ICollection<DeviceTypeInGroupMapping> DeviceTypesInGroupMapping { get; set; } = new List<DeviceTypeInGroupMapping>();

        /// <summary>
        /// Copy kept for the audit entry: the source group list is copied, navigations are shared.
        /// </summary>
        public PropertyBasedGroupMaping Clone()
        {
            // The two ICollection properties are shared too, so adding to either copy's
            // GroupMappingsCustomAttributes or DeviceTypesInGroupMapping changes both.
            var clone = (PropertyBasedGroupMaping)MemberwiseClone();
            // A null list stays null in the copy.
            clone.SourceGroupIds = SourceGroupIds?.ToList();
            return clone;
        }
    }

    /// <summary>
    /// Custom attribute value a mapping sets on the devices it maps (dbo.GroupMappingsCustomAttributes).
    /// </summary>
    public class GroupMappingsCustomAttribute
    {
        public int Id { get; set; }

        public string? AttributeId { get; set; }

        public string? AttributeValue { get; set; }

        public int MappingId { get; set; }

        public int? StoredPropertyId { get; set; }

        public virtual StoredProperty? StoredProperty { get; set; }

        public virtual PropertyBasedGroupMaping? PropertyBasedGroupMapping { get; set; }
    }
}
