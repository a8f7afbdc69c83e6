/*
 * Declares conversions on Property objects. It builds one from a profile property, converts units
 * to a measurement system, truncates values, and converts a raw value by property id with an out
 * flag for modification.
 */
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.DataStructures.UnitConversion;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;

namespace Dratavo.Connect.ManagementServer.Services.UnitConversion
{
    public interface IPropertyConversionService
    {
        Property CreatePropertyObject(ProfileProperty profileProperty);
        Property ConvertPropertyUnits(Property property, MeasurementSystem measurementSystem);
        Property TruncatePropertyValue(Property property);
        Property ConvertPropertyValue(string propertyId, string propertyValue, MeasurementSystem measurementSystem, out bool propertyModified);
    }
}
