/*
 * Checks the string value of a stored property against the rules for its type. IsEnumValue tests
 * whether a value is in an allowed list: numeric types compare parsed numbers, MAC addresses
 * compare exact strings. ValidateGeolocationProperty turns comma- or semicolon-separated
 * coordinates into serialized GeoLocation JSON. ValidateGeolocationJsonProperty accepts text that
 * is already GeoLocation JSON. The three methods share no state except the logger.
 */
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using Serilog;
using Dratavo.IoT.Common.Definitions.DataTypes;
using Dratavo.IoT.Common.Logging;

namespace Dratavo.IoT.ManagementServer.Services.StoredProperties;

/// <summary>
/// Helper class for handling stored properties and their validation.
/// </summary>
public static class StoredPropertyHelper
{
    /// <summary>
    /// Only IsEnumValue writes to this logger, and only when parsing throws.
    /// </summary>
    private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod()!.DeclaringType);

    #region private methods

    private static bool IsEnumValue(string value, List<string> enumValues, PropertyType type)
    {
        // A value that cannot be parsed, or is out of range, makes float.Parse or int.Parse throw.
        // The catch below then logs the message and reports no match.
        try
        {
            switch (type)
            {
                case PropertyType.Decimal:
                    foreach (var val in enumValues)
                    {
                        float.TryParse(val, NumberStyles.AllowLeadingWhite |
                                            NumberStyles.AllowTrailingWhite |
                                            NumberStyles.AllowLeadingSign |
                                            NumberStyles.AllowDecimalPoint |
                                            NumberStyles.AllowThousands |
                                            NumberStyles.AllowExponent,
                            CultureInfo.InvariantCulture, out var result);

                        // The comparison uses the parsed numbers, not the text. For example, value
                        // "1e3" matches a list entry "1000.0" because both parse to 1000f.
                        if (result == float.Parse(value, CultureInfo.InvariantCulture))
                        {
                            return true;
                        }
                    }

                    return false;

                case PropertyType.Integer:
                    foreach (var val in enumValues)
                    {
                        // Thousands separators are allowed here, so a list entry "1,000" parses to
                        // 1000 and matches value "1000".
                        int.TryParse(val, NumberStyles.Integer
                                          | NumberStyles.AllowLeadingWhite
                                          | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign |
                                          NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var result);

                        if (result == int.Parse(value))
                        {
                            return true;
                        }
                    }

                    return false;

                case PropertyType.WiFiMacAddress:
                    // This is an exact, case-sensitive string match, so "AA:BB:CC:DD:EE:FF" does
                    // not match the same address in lower case.
                    return enumValues.Contains(value);

                // A value of any other property type never counts as an enum match.
                default:
                    return false;
            }
        }
        catch (Exception e)
        {
            Log.Error("Exception occured: {EMessage}", e.Message);
            return false;
        }
    }

    private static bool ValidateGeolocationProperty(string propValue, out string? value)
    {
        value = null;

        // Commas and semicolons can be mixed, and each part is trimmed. Empty parts are kept, so
        // "48.1,,11.5" gives three parts and then fails on the empty second one.
        var elements = propValue.Split(new[] { ',', ';' }, StringSplitOptions.TrimEntries);

        // latitude and longitude are mandatory, altitude is optional
        if (elements.Length < 2 || elements.Length > 3)
        {
            return false;
        }

        var latitudeIsValid = double.TryParse(elements[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var latitudeValue);
        // Both range bounds are inclusive, so a latitude of exactly -90 or 90 is accepted.
        if (!latitudeIsValid || latitudeValue is < -90 or > 90)
        {
            return false;
        }

        var longitudeIsValid = double.TryParse(elements[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var longitudeValue);
        if (!longitudeIsValid || longitudeValue is < -180 or > 180)
        {
            return false;
        }

        var altitudeValue = 0.0;
        if (elements.Length == 3)
        {
            var altitudeIsValid = double.TryParse(elements[2], NumberStyles.Float, CultureInfo.InvariantCulture, out altitudeValue);
            if (!altitudeIsValid)
            {
                return false;
            }
        }

        var location = new GeoLocation
        {
            Latitude = latitudeValue,
            Longitude = longitudeValue
        };

        // Altitude is set only when a third part was given, so two-part input leaves it at the
        // GeoLocation default. For example, "48.1; 11.5, 520" sets all three values.
        if (elements.Length == 3)
        {
            location.Altitude = altitudeValue;
        }

        // The caller receives the re-serialized JSON, not the input text.
        value = JsonSerializer.Serialize(location);
        return true;
    }

    private static bool ValidateGeolocationJsonProperty(string propValue, out string? value)
    {
        value = null;

        // The text is not trimmed, so a leading or trailing space fails this brace check.
        if (propValue.StartsWith('{') && propValue.EndsWith('}'))
        {
            try
            {
                // The deserialized object is discarded; success only shows that the text parses as
                // GeoLocation. The original string is returned unchanged.
                JsonSerializer.Deserialize<GeoLocation>(propValue);
                value = propValue;
                return true;
            }
            catch (JsonException)
            {
                return false;
            }
        }

        return false;
    }
    #endregion
}
