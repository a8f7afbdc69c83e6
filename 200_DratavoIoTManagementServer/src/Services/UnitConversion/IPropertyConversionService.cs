/*
 * Declares conversions on device properties: building one from a profile property, converting its
 * units to a measurement system, and truncating its value.
 */
using Dratavo.IoT.ManagementServer.DataStructures.Settings;
using Dratavo.IoT.ManagementServer.DataStructures.UnitConversion;
using Dratavo.IoT.ProtocolDefinitions.Models.Profile;

namespace Dratavo.IoT.ManagementServer.Services.UnitConversion
{
    public interface IPropertyConversionService
    {
        Property CreatePropertyObject(ProfileProperty profileProperty);
        Property ConvertPropertyUnits(Property property, MeasurementSystem measurementSystem);
        Property TruncatePropertyValue(Property property);
        /// <summary>
        /// Converts a raw id and value pair directly, returning the property and setting
        /// propertyModified as a second result.
        /// </summary>
        Property ConvertPropertyValue(string propertyId, string propertyValue,
            MeasurementSystem measurementSystem, out bool propertyModified);
    }
}
