using Dratavo.IoT.ManagementServer.DataStructures.Permissions;
using Dratavo.IoT.ManagementServer.DataStructures.Settings;
using System;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities
{
    /// <summary>
    /// Each StoredProp table entry holds meta data for a stored property.
    /// </summary>
    public class StoredProperty : IDatabaseEntity
    {
        /// <summary>
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Name of a stored property e.g. SatoPrinter.Test, should not be blank allowed characters
        /// [A-Za-z0-9., +]
        /// Check that duplicate names do not exist.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// PropertyId of a stored property indicates a combination of device type id and property id.
        /// It has a form of "{DeviceTypeId}.{PropertyId}".
        /// ALL for stored properties bound to all device types.
        /// Check that a referenced table entry exists.
        /// </summary>
        public string PropertyId { get; set; }

        /// <summary>
        /// Is set automatically once a stored property is created.
        /// Client cannot modify or specify a value for this property.
        /// </summary>
        public DateTimeOffset CreationDate { get; set; }

        /// <summary>
        /// Is set automatically once a stored property is modified.
        /// Client cannot modify or specify a value for this property.
        /// </summary>
        public DateTimeOffset LastModifiedDate { get; set; }

        /// <summary>
        /// Indicates id of a user, who has created a stored property
        /// Set automatically based on authentication information
        /// No check is required
        /// </summary>
        public int CreatedBy { get; set; }

        /// <summary>
        /// Indicates id of a user, who has modified a stored property last time
        /// Set automatically based on authentication information
        /// No check is required
        /// </summary>
        public int LastModifiedBy { get; set; }

        /// <summary>
        /// Indicates a user, who has created a stored property
        /// Set automatically based on authentication information
        /// No check is required
        /// </summary>
#pragma warning disable CS0419 // Ambiguous reference in cref attribute
        [JsonIgnore]
        public virtual SecurityUser CreatedByUser { get; set; }

        /// <summary>
        /// Indicates a user, who has modified a stored property last time
        /// Set automatically based on authentication information
        /// No check is required
        /// </summary>
        [JsonIgnore]
        public virtual SecurityUser LastModifiedByUser { get; set; }
#pragma warning restore CS0419

        /// <summary>
        /// </summary>
        /// <returns></returns>
        public StoredProperty Clone() =>
            (StoredProperty)MemberwiseClone();

        /// <summary>
        /// Returns true if stored property is a device group property.
        /// </summary>
        [JsonIgnore]
        public bool IsDeviceGroupStoredProperty => CheckIsDeviceGroupStoredPropertyId(PropertyId);

        /// <summary>
        /// Returns true if the property id is for device group stored properties.
        /// </summary>
        /// <param name="propertyId"></param>
        /// <returns></returns>
        public static bool CheckIsDeviceGroupStoredPropertyId(string propertyId) =>
            propertyId?.Contains(GlobalConstants.StoredPropertyPrefix + "#" + GlobalConstants.StoredPropertyDeviceGroupIdentifier) ?? false;
    }
}
