/*
 * Reasons a bulk import of stored properties rejects a row or value; Unknown is 0, the default.
 */
namespace Dratavo.IoT.ManagementServer.WebEntities.StoredProperties;

public enum BulkImportErrorCode
{
    Unknown,
    InvalidDeviceTypeName,
    SerialNumberNotApplicable,
    DeviceNotFound,
    InvalidPropertyName,
    DuplicatePropertyName,
    InvalidPropertyValue,
    PropertyValueOutOfRange,
    PropertyValueInvalidEnum
}
