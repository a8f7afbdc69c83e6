/*
 * Static helpers for stored properties: GeneratePropertyId builds an id from a name and a device
 * type id, and IsPropertyValueValid checks a value held as text against a ResourceType. The
 * validator checks the text against the data type first, then against enum values through
 * IsEnumValue, then against the numeric range, and reports through its out error code which step
 * failed. Geolocation text is accepted as JSON or as a coordinate list. In both cases the ref
 * value ends up as GeoLocation JSON, which the later enum and range steps see.
 */
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.WebEntities.StoredProperties;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace Dratavo.Connect.ManagementServer.Services.StoredProperties
{
    /// <summary>
    /// Provides helper methods around stored properties
    /// </summary>
    public static class StoredPropertyHelper
    {
        #region Fields
        private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod()!.DeclaringType);
        /// <summary>
        /// Generated ids are passed to Truncate with this limit.
        /// </summary>
        private static int StoredPropertyIdMaxLength = 256;
        /// <summary>
        /// Has the same prefix# start as ids from GeneratePropertyId, followed by the device group
        /// identifier instead of a device type id.
        /// </summary>
        public static string FullGroupStoredPropertyIdentifier = $"{GlobalConstants.StoredPropertyPrefix}#{GlobalConstants.StoredPropertyDeviceGroupIdentifier}";

        #endregion

        #region Public methods

        /// <summary>
        /// Generate a stored property id based on the property name and device type id
        /// </summary>
        /// <param name="propertyName">Property name</param>
        /// <param name="deviceTypeInternalId">Model internal ID</param>
        /// <returns>Stored property ID</returns>
        public static string GeneratePropertyId(string propertyName, string? deviceTypeInternalId)
        {
            // Example: "Room Temp" with type id "ab12" gives the prefix, then #ab12_room_temp,
            // then the current Unix seconds. Without a type id, a new GUID written as 32 hex
            // digits with no hyphens takes its place.
            propertyName = propertyName.ToLower().Replace(' ', '_');
            string hex = deviceTypeInternalId ?? Guid.NewGuid().ToString("N");
            return $"{GlobalConstants.StoredPropertyPrefix}#{hex}_{propertyName}{DateTimeOffset.UtcNow.ToUnixTimeSeconds()}"
                   .Truncate(StoredPropertyIdMaxLength);
        }

        /// <summary>
        /// Check a value given as text against the property type, its enum and its range.
        /// A geolocation value is rewritten as GeoLocation JSON.
        /// </summary>
        public static bool IsPropertyValueValid(ref string value, ResourceType type, out BulkImportValuesErrorCode errorCode)
        {
            // The error code starts as InvalidPropertyValue, so every failure in the type switch
            // reports it; only the enum and range steps replace it, and success sets Unknown.
            errorCode = BulkImportValuesErrorCode.InvalidPropertyValue;
            switch (type.Type)
            {
                case PropertyType.integer:
                    // AllowThousands lets "1,000" pass; "1.5" or a value beyond int range fails.
                    if (!int.TryParse(value, NumberStyles.Integer | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out _))
                    {
                        return false;
                    }
                    break;
                case PropertyType.@float:
                // Float and double share the same double parse.
                case PropertyType.@double:
                    if (!double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out _))
                    {
                        return false;
                    }
                    break;
                case PropertyType.boolean:
                    // bool.TryParse accepts "true" or "FALSE" in any case, but not "1".
                    if (!bool.TryParse(value, out _))
                    {
                        return false;
                    }
                    break;
                case PropertyType.geolocation:
                    // The JSON form is tried first, then the coordinate list; the ref value is
                    // replaced by the JSON that either one produced.
                    if (!ValidateGeolocationJsonProperty(value, out var geoLocation) && !ValidateGeolocationProperty(value, out geoLocation))
                    {
                        return false;
                    }
                    value = geoLocation;
                    break;
                case PropertyType.@string:
                    // A string exactly MaxStringLength long passes; types not named in this switch
                    // skip the type check.
                    if (value.Length > type.MaxStringLength)
                    {
                        return false;
                    }
                    break;
            }

            // Runs only when enum values exist; for geolocation it sees the rewritten JSON value.
            if (type.EnumValues?.Values.Count > 0 && !IsEnumValue(value, type.EnumValues.Values, type.Type))
            {
                errorCode = BulkImportValuesErrorCode.PropertyValueInvalidEnum;
                return false;
            }

            // The range applies only when the value parses as a number, and each bound only when
            // it parses. Example: with min "0" and max "100", "150" fails as out of range, while
            // "abc" skips this check.
            if (type.RangeValues != null && double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var number)
                && ((double.TryParse(type.RangeValues.MinValue, NumberStyles.Float, CultureInfo.InvariantCulture, out var min) && number < min)
                    || (double.TryParse(type.RangeValues.MaxValue, NumberStyles.Float, CultureInfo.InvariantCulture, out var max) && number > max)))
            {
                errorCode = BulkImportValuesErrorCode.PropertyValueOutOfRange;
                return false;
            }

            errorCode = BulkImportValuesErrorCode.Unknown;
            return true;
        }

        /// <summary>
        /// Check if provided value is enum
        /// Accepts the stored property value and enum values and returns if the stored property value is present in the enum values array
        /// returns false if value not present
        /// </summary>
        private static bool IsEnumValue(string value, List<string> enumValues, PropertyType type)
        {
            try

            {
                // Only float, integer and string types are matched; any other type returns false,
                // as does any exception thrown while parsing, which is logged.
                switch (type)
                {
                    case PropertyType.@float:
                        foreach (var enumValue in enumValues)
                        {
                            // An enum entry that does not parse compares as 0.
                            float.TryParse(enumValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var val);
                            if (val == float.Parse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture))
                            {
                                return true;
                            }
                        }

                        break;
                    case PropertyType.integer:
                        foreach (var enumValue in enumValues)
                        {
                            int.TryParse(enumValue, NumberStyles.Integer | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var val);
                            if (val == int.Parse(value))
                            {
                                return true;
                            }
                        }

                        break;
                    case PropertyType.@string:
                        // String matching is exact and case-sensitive.
                        return enumValues.Contains(value);
                }
                return false;
            }
            catch (Exception e)
            {
                Log.Error("Exception occured: {EMessage}", e.Message);
                return false;
            }
        }

        /// <summary>
        /// Splits on comma or semicolon and trims each part; "47.5; 8.2" gives latitude 47.5 and
        /// longitude 8.2 with no altitude, while four parts or latitude 91 fail. Both bounds are
        /// inclusive.
        /// </summary>
        private static bool ValidateGeolocationProperty(string propValue, out string value)
        {
            value = null;
            var geoParameters = propValue.Split([',', ';'], StringSplitOptions.TrimEntries);
            if (geoParameters.Length < 2 || geoParameters.Length > 3)
            {
                return false;
            }

            if (!double.TryParse(geoParameters[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double latitude) || latitude < -90 || latitude > 90)
            {
                return false;
            }

            if (!double.TryParse(geoParameters[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double longitude) || longitude < -180 || longitude > 180)
            {
                return false;
            }

            double altitude = 0;

            if (geoParameters.Length == 3 && !double.TryParse(geoParameters[2], NumberStyles.Float, CultureInfo.InvariantCulture, out altitude))
            {
                return false;
            }

            var geoLocation = new GeoLocation
            {
                Latitude = latitude,
                Longitude = longitude
            };

            // Altitude is set only when a third part was given, so a two-part value leaves
            // GeoLocation's own default.
            if (geoParameters.Length == 3)
            {
                geoLocation.Altitude = altitude;
            }

            value = JsonSerializer.Serialize(geoLocation);
            return true;
        }

        /// <summary>
        /// Accepts only text wrapped in braces that deserializes as GeoLocation, and returns that
        /// text unchanged, without the coordinate bounds that the list form checks.
        /// </summary>
        private static bool ValidateGeolocationJsonProperty(string propValue, out string value)
        {
            value = null;
            if (propValue.StartsWith('{') && propValue.EndsWith('}'))
            {
                try
                {
                    JsonSerializer.Deserialize<GeoLocation>(propValue);
                    value = propValue;
                    return true;
                }
                catch (JsonException)
                {
                    // Only a JsonException counts as failure here; other exceptions from
                    // Deserialize are not caught.
                    return false;
                }
            }

            return false;
        }

        #endregion
    }
}
