/*
 * Bulk import error codes for stored property values carry explicit numbers, so each code keeps
 * its value even if members are reordered.
 */
namespace Dratavo.Connect.ManagementServer.WebEntities.StoredProperties
{
    /// <summary>
    /// Represents possible error codes for a stored property.
    /// </summary>
    public enum BulkImportValuesErrorCode
    {
        /// <summary>
        /// Zero is also the default value of an unset field of this type.
        /// </summary>
        Unknown = 0,
        InvalidDeviceTypeName = 1,
        SerialNumberNotApplicable = 2,
        DeviceNotFound = 3,
        InvalidPropertyName = 4,
        DuplicatePropertyName = 5,
        InvalidPropertyValue = 6,
        PropertyValueOutOfRange = 7,
        PropertyValueInvalidEnum = 8,
        InvalidGroupPath = 9,
        ForbiddenDeviceType = 10,
        ForbiddenDeviceGroup = 11
    }
}
