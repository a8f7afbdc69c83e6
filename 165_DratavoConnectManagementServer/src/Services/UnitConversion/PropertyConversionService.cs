/*
 * Converts numeric property values, range bounds and display precision between metric and imperial
 * units. It also parses unit strings such as "km/hr", "10³ m" or "1/1000 in" into a leading
 * multiplier plus unit tokens with powers. ParseUnits and ParseUnitsSequence tokenize a string,
 * CalculateConversionData folds each token's table entry into one conversion factor and dimension,
 * and GetParsedConversionFactor checks that two such results agree before composing a from-to
 * factor, which GetConversionFactor caches. ConvertPropertyUnits must run for a property id and
 * measurement system before ConvertPropertyValue, because the latter only reads the original and
 * converted properties that the former stores. Both caches are static, so every instance of the
 * service shares them, and nothing in this class removes entries.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.ManagementServer.DataStructures.UnitConversion;
using Dratavo.Connect.ProtocolDefinitions.Models.Data;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;
using Property = Dratavo.Connect.ManagementServer.DataStructures.UnitConversion.Property;
using Range = Dratavo.Connect.ProtocolDefinitions.Models.Data.Range;
using Serilog;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services.UnitConversion;

public class PropertyConversionService : IPropertyConversionService
{
    /// <summary>
    /// In a static field initializer the current method is the type's static constructor, so
    /// DeclaringType is this class and every log entry carries it as its source context.
    /// </summary>
    private static readonly ILogger Log =  Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Number of significant figures TruncateValue keeps when a property has no display precision;
    /// it is passed to RoundToSignificantFigures as sigFigs.
    /// </summary>
    private static readonly int RoundingPrecision = 5;
    
    //original conversion tuples for avoiding conversion more than once
    private static ConcurrentDictionary<(string id, MeasurementSystem measurementSystem), (Property, Property, bool)> originalConvertedDictionary =
        new ConcurrentDictionary<(string id, MeasurementSystem), (Property, Property, bool)>();
    
    // cache of converted unit values dictionary, for not having the need to re-generate
    private static ConcurrentDictionary<(string, string), UnitConversionFactor> conversionFactors =
        new ConcurrentDictionary<(string, string), UnitConversionFactor>();

    /// <summary>
    /// On its own the plain degree sign is a synonym for the angle unit degrees, while "°C" and
    /// "°F" built from it are temperature synonyms, because UnitNameRegex reads the letter after
    /// the sign as part of one name.
    /// </summary>
    private static readonly string DegreeChar = "°";
    /// <summary>
    /// Single-character Fahrenheit sign; it is a degreeF synonym and the imperial counterpart
    /// listed for Celsius.
    /// </summary>
    private static readonly string DegreeFChar = "℉";
    /// <summary>
    /// Single-character Celsius sign; it is a degreeC synonym and the metric counterpart listed for
    /// Fahrenheit.
    /// </summary>
    private static readonly string DegreeCChar = "℃";

    /// <summary>
    /// Matches an optional sign and any run of digits at the start, so it succeeds even on an empty
    /// run. ParseUnits uses the match length to split a superscript multiplier into mantissa and
    /// exponent, e.g. "10³" gives "10". Every pattern here is compiled and bounded by the
    /// configured match timeout, and an overlong match raises RegexMatchTimeoutException rather
    /// than running on.
    /// </summary>
    private static readonly Regex IntegerRegex = new Regex("^[+\\-]?\\d*",
        RegexOptions.Compiled, TimeSpan.FromMilliseconds(MSParameterInfo.RegexMatchTimeoutInMs));

    /// <summary>
    /// Leading plain number, such as "1000" in "1000 mg" or ".5" in ".5 kg". At least one digit is
    /// required after the optional dot, so a bare sign or dot does not match.
    /// </summary>
    private static readonly Regex NumberMultiplierRegex = new Regex("^\\s*[+\\-]?\\d*\\.?\\d+",
        RegexOptions.Compiled, TimeSpan.FromMilliseconds(MSParameterInfo.RegexMatchTimeoutInMs));

    /// <summary>
    /// Leading fraction such as "1/1000" or "/100". The numerator is optional but the denominator
    /// needs digits, so a unit ratio like "m/s" is not taken for a multiplier.
    /// </summary>
    private static readonly Regex FractionMultiplierRegex = new Regex("^\\s*(?:[+\\-]?\\d+)?\\/(?:[+\\-]?\\d+)",
        RegexOptions.Compiled, TimeSpan.FromMilliseconds(MSParameterInfo.RegexMatchTimeoutInMs));

    /// <summary>
    /// Leading integer power written with a caret, such as "10^3" or "2^-8"; digits are required on
    /// both sides of the caret.
    /// </summary>
    private static readonly Regex PowerMultiplierRegex = new Regex("^\\s*[+\\-]?\\d+\\^[+\\-]?\\d+",
        RegexOptions.Compiled, TimeSpan.FromMilliseconds(MSParameterInfo.RegexMatchTimeoutInMs));

    /// <summary>
    /// Leading integer followed by an optional superscript plus or minus and one or more
    /// superscript digits, such as "10³" or "10⁻⁶".
    /// </summary>
    private static readonly Regex SuperscriptMultiplierRegex = new Regex("^\\s*[+\\-]?\\d+[\\u207a\\u207b]?[\\u2070\\u00b9\\u00b2\\u00b3\\u2074-\\u2079]+",
        RegexOptions.Compiled, TimeSpan.FromMilliseconds(MSParameterInfo.RegexMatchTimeoutInMs));

    /// <summary>
    /// Unit name: optional whitespace, then a letter, percent, degree, Fahrenheit, Celsius or micro
    /// sign, then word characters or the same symbols. Because digits count as word characters
    /// after the first position, "m2" is read as one name and not as metres squared.
    /// </summary>
    private static readonly Regex UnitNameRegex = new Regex("^\\s*[A-Za-z%\\u00b0\\u2109\\u2103\\u00b5\\u03bc][\\w%\\u00b0\\u2109\\u2103\\u00b5\\u03bc]*",
        RegexOptions.Compiled, TimeSpan.FromMilliseconds(MSParameterInfo.RegexMatchTimeoutInMs));

    /// <summary>
    /// Exponent written with a caret straight after a unit name, such as "^2" or "^-1". No
    /// whitespace is allowed before the caret.
    /// </summary>
    private static readonly Regex PowerExpressionRegex = new Regex("^\\^[+\\-]?\\d+",
        RegexOptions.Compiled, TimeSpan.FromMilliseconds(MSParameterInfo.RegexMatchTimeoutInMs));

    /// <summary>
    /// Exponent written in superscript straight after a unit name, such as "²" or "⁻¹".
    /// </summary>
    private static readonly Regex SuperScriptExpressionRegex = new Regex("^[\\u207a\\u207b]?[\\u2070\\u00b9\\u00b2\\u00b3\\u2074-\\u2079]+",
        RegexOptions.Compiled, TimeSpan.FromMilliseconds(MSParameterInfo.RegexMatchTimeoutInMs));
    
    // a source of truth for all units supported in sync, the key may store several synonyms, to be translated to one value
    private readonly Dictionary <string[], UnitDefinition> unitDefinitions = new Dictionary<string[], UnitDefinition>
    {
        {
            //length
            new[] { "metre", "metres", "meter", "meters", "m" }, 
            new UnitDefinition(
                new UnitConversionFactor(1,0), 
                new Dimension(1,0,0,0,0), 
                null, "ft")
        },
        {
            new[] { "centimetre", "centimetres", "centimeter", "centimeters", "cm" }, 
            new UnitDefinition(
                new UnitConversionFactor(100,0), 
                new Dimension(1,0,0,0,0), 
                null, "in")
        },
        {
            new[] { "millimetre", "millimetres", "millimeter", "millimeters", "mm" }, 
            new UnitDefinition(
                new UnitConversionFactor(1000,0), 
                new Dimension(1,0,0,0,0), 
                null, "in")
        },
        {
            new[] { "kilometre", "kilometres", "kilometer", "kilometers", "km"}, 
            new UnitDefinition(
                new UnitConversionFactor(0.001,0), 
                new Dimension(1,0,0,0,0), 
                null, "mi")
        },
        {
            new[] { "inch", "inches", "in"}, 
            new UnitDefinition(
                new UnitConversionFactor(39.3700787401575,0), 
                new Dimension(1,0,0,0,0), 
                "cm",null)
        },
        {
            new[] { "foot", "feet", "ft"}, 
            new UnitDefinition(
                new UnitConversionFactor(3.280841666666667,0), 
                new Dimension(1,0,0,0,0), 
                "m",null)
        },
        {
            new[] { "yard", "yards", "yd", "yds"}, 
            new UnitDefinition(
                new UnitConversionFactor(1.093613888888889,0), 
                new Dimension(1,0,0,0,0), 
                "m",null)
        },
        {
            new[] { "mile", "miles", "mi"}, 
            new UnitDefinition(
                new UnitConversionFactor(0.000621371,0), 
                new Dimension(1,0,0,0,0), 
                "km", null)
        },
        
        //time
        {
            new[] { "second","seconds","s","sec" }, 
            new UnitDefinition(
                new UnitConversionFactor(1,0), 
                new Dimension(0,0,1,0,0), 
                null, null)
        },
        {
            new[] { "minute","minutes","min" }, 
            new UnitDefinition(
                new UnitConversionFactor(1/60.0,0), 
                new Dimension(0,0,1,0,0), 
                null, null)
        },
        {
            new[] { "hour","hours","hr" }, 
            new UnitDefinition(
                new UnitConversionFactor(1/3600.0,0), 
                new Dimension(0,0,1,0,0), 
                null, null)
        },
        {
            new[] { "millisecond","milliseconds","ms" }, 
            new UnitDefinition(
                new UnitConversionFactor(1000,0), 
                new Dimension(0,0,1,0,0), 
                null, null)
        },
        
        //weight & mass
        {
            new[] { "kilogram", "kilograms", "kilogramme", "kilogrammes","kg" }, 
            new UnitDefinition(
                new UnitConversionFactor(1,0), 
                new Dimension(0,1,0,0,0), 
                null, "lb")
        },
        {
            new[] { "gram", "grams", "gramme", "grammes", "g" },
            new UnitDefinition(
                new UnitConversionFactor(1000,0), 
                new Dimension(0,1,0,0,0), 
                null, "oz")
        },
        {
            new[]{"pound","pounds","lb"},
            new UnitDefinition(
                new UnitConversionFactor(2.20462,0), 
                new Dimension(0,1,0,0,0), 
                "kg",null)
        },
        {
            new[]{"ounce","ounces","oz"},
            new UnitDefinition(
                new UnitConversionFactor(35.27392,0), 
                new Dimension(0,1,0,0,0), 
                "g",null)
        },
        
        // temperature
        {
            new[] { "degreeC", DegreeChar + "C", DegreeCChar },
            new UnitDefinition(
                new UnitConversionFactor(1,0), 
                new Dimension(0,0,0,1,0), 
                null, DegreeFChar)
        },
        {
            new[] { "degreeF", DegreeChar + "F", DegreeFChar },
            new UnitDefinition(
                new UnitConversionFactor(1.8,32), 
                new Dimension(0,0,0,1,0), 
                DegreeCChar,null)
        },
        {
            new[] { "Kelvin", "K" },
            new UnitDefinition(
                new UnitConversionFactor(1,273.15), 
                new Dimension(0,0,0,1,0), 
                null,null)
        },

        //speed
        
        {
            new[] { "mph" },
            new UnitDefinition(
                new UnitConversionFactor(2.23694,0),
                new Dimension(1,0,-1,0,0), 
                "kph",null)
        },
        {
            new[] { "kph" },
            new UnitDefinition(
                new UnitConversionFactor(3.6,0),
                new Dimension(1,0,-1,0,0), 
                null,"mph")
        },
        {
            new[]  { "degree","degrees", DegreeChar},
            new UnitDefinition(
                new UnitConversionFactor(57.29577951308232,0), //=360/(2Pi)
                new Dimension(0,0,0,0,1), 
                null,null)
        },
        {
            new[]  { "radian","radians"},
            new UnitDefinition(
                new UnitConversionFactor(1,0), 
                new Dimension(0,0,0,0,1), 
                null,null)
        },
    };
    
    // expanded dictionary is crated from the source of truth
    private readonly Dictionary<string, UnitDefinition> unitDefinitionDictionary = new Dictionary<string, UnitDefinition>();
    
    //constructor - creates the dictionary with all synonyms
    public PropertyConversionService()
    {
        // The instance map is filled once per service object from the synonym table.
        unitDefinitionDictionary.Clear();
        // Each table factor maps a value in its dimension's base unit (metre, second, kilogram,
        // degree Celsius, radian, all with factor 1 and offset 0) to that unit as value ×
        // Multiplier + Offset. For example, 20 °C × 1.8 + 32 gives 68 °F, and 2 m × 3.2808… gives
        // feet. Dimension arguments come in the order length, mass, time, temperature, angle, the
        // order GetUnitDefinition copies them in, so speed (1,0,-1,0,0) is length over time. The
        // last two arguments are the metric and imperial counterparts. The string-array keys are
        // only iterated, never looked up.
        foreach (var pair in unitDefinitions)
        {
            foreach (var name in pair.Key)
            {
                // Dictionary.Add throws ArgumentException on a repeated key, so each synonym may
                // appear in only one group. Lookups use the default case-sensitive comparer, so
                // "KG" or "Km" find no definition and end up as unconvertible tokens.
                unitDefinitionDictionary.Add(name, pair.Value);
            }
        }
    }

    /// <summary>
    /// Builds a Property that has no value from a profile definition. Its unit comes straight from
    /// the type's UnitOfMeasure, and the range is a new Range object separate from the profile's
    /// RangeValues.
    /// </summary>
    public Property CreatePropertyObject(ProfileProperty profileProperty)
    {
        double? DisplayPrecision = null;
        if (profileProperty.Type?.DisplayPrecision != null)
        {
            // Precision text that fails to parse becomes 0, and TruncateValue treats a precision
            // of 0 as "return the raw number text".
            double.TryParse(profileProperty.Type?.DisplayPrecision, out double tmp);
            DisplayPrecision = tmp;
        }

        // The range stays null when the type has no RangeValues. TruncateValue then rounds to
        // significant figures by digit count alone.
        Range? range = null;
        if (profileProperty.Type?.RangeValues != null)
        {
            range = new Range
            {
                MinValue = profileProperty.Type.RangeValues.MinValue,
                MaxValue = profileProperty.Type.RangeValues.MaxValue,
            };
        }
        return new Property(
            profileProperty.Id, 
            null,
            profileProperty.Type?.UnitOfMeasure,
            profileProperty, 
            range,
            DisplayPrecision);
    }

    /// <summary>
    /// Returns a copy carrying the target unit with converted range bounds and precision. It
    /// records (original, converted, changed flag) under the property id and measurement system, so
    /// that repeat calls and ConvertPropertyValue reuse that record.
    /// </summary>
    public Property ConvertPropertyUnits(Property property, MeasurementSystem measurementSystem)
    {
        // Without a profile definition there is no type to test, so null is returned and nothing
        // is cached.
        if (property.ProfileProperty == null)
        {
            Log.Error("Attempt to convert property with no definition");
            return null;
        }
        // The cache key is only the id and measurement system. A hit returns the converted
        // property stored first, which is the input itself when no unit change was needed.
        if (originalConvertedDictionary.ContainsKey((property.Id, measurementSystem)))
        {
            originalConvertedDictionary.TryGetValue((property.Id, measurementSystem), out var val);
            return val.Item2;
        }
        // do not convert property without UnitOfMeasure or non numeric
        if (!string.IsNullOrWhiteSpace(property.UnitOfMeasure))
        {
            // Only these numeric and date/time types take part. For any other type, or for a blank
            // unit, the input comes back unchanged and nothing is cached, so ConvertPropertyValue
            // later returns null for that id.
            if (property.ProfileProperty.Type.Type == PropertyType.@double ||
                property.ProfileProperty.Type.Type == PropertyType.Currency ||
                property.ProfileProperty.Type.Type == PropertyType.date ||
                property.ProfileProperty.Type.Type == PropertyType.datetime ||
                property.ProfileProperty.Type.Type == PropertyType.time ||
                property.ProfileProperty.Type.Type == PropertyType.Duration ||
                property.ProfileProperty.Type.Type == PropertyType.integer ||
                property.ProfileProperty.Type.Type == PropertyType.@long ||
                property.ProfileProperty.Type.Type == PropertyType.Numeric)
            {
                // get display and convert value
                string targetMeasurementUnit = GetTargetMeasurementUnit(property, measurementSystem);

                // Equal unit strings mean nothing to convert; only a differing target builds a
                // converted copy.
                if (property.UnitOfMeasure != targetMeasurementUnit)
                {
                    // The Value text is carried over as it is; only the unit, the range bounds and
                    // the precision are converted here.
                    Property returnValue = new Property(property.Id, property.Value, targetMeasurementUnit, property.ProfileProperty, property.Range, property.DisplayPrecision);
                    
                    if (property.ProfileProperty.Type?.RangeValues != null)
                    {
                        if (property.ProfileProperty.Type.RangeValues.MaxValue != null)
                        {
                            // A bound that fails to parse is converted as 0. A maximum of "100"
                            // going from degreeC to degreeF becomes 100 × 1.8 + 32 = 212.
                            double.TryParse(property.ProfileProperty.Type.RangeValues.MaxValue, out double maxValue);
                            returnValue.Range.MaxValue = ConvertValue(
                                property.UnitOfMeasure,
                                targetMeasurementUnit, maxValue).ToString();
                        }
                        
                        if (property.ProfileProperty.Type.RangeValues.MinValue != null)
                        {
                            double.TryParse(property.ProfileProperty.Type.RangeValues.MinValue, out double minValue);
                            returnValue.Range.MinValue = ConvertValue(
                                property.UnitOfMeasure,
                                targetMeasurementUnit, minValue).ToString();
                        }
                    }

                    // Display precision is a step between values, so only the multiplier applies:
                    // 0.1 °C becomes 0.1 × 1.8 = 0.18 °F rather than 32.18. When no factor can be
                    // built, the precision stays as copied.
                    if (property.DisplayPrecision != null)
                    {
                        UnitConversionFactor conversionFactor = GetConversionFactor(property.UnitOfMeasure,
                            targetMeasurementUnit);
                        if (conversionFactor != null)
                        {
                            List<double> listResult = ConvertChangesFromFactor(conversionFactor,
                                new List<double> { property.DisplayPrecision.Value });

                            returnValue.DisplayPrecision = listResult[0];
                        }
                    }
                    
                    // Item3 set to true records that the unit changed, and ConvertPropertyValue
                    // reports it as propertyModified. TryAdd keeps whichever entry was stored
                    // first if two threads race on the same key.
                    originalConvertedDictionary.TryAdd((property.Id, measurementSystem),
                        (property,
                            returnValue,
                            true));
                    
                    return returnValue;
                }
                else
                {
                    // The unit already matches the target, so the input is cached as both original
                    // and converted with the flag false. Value conversion later runs from the unit
                    // to itself.
                    originalConvertedDictionary.TryAdd((property.Id, measurementSystem),
                        (property,
                            property,
                            false));
                }
            }
        }

        return property;
    }

    /// <summary>
    /// Converts an incoming value text from the original unit to the converted unit that
    /// ConvertPropertyUnits recorded for the same id and system. It returns null when no such
    /// record exists. propertyModified is the stored unit-changed flag, not a comparison of value
    /// texts.
    /// </summary>
    public Property ConvertPropertyValue(string propertyId, string propertyValue, MeasurementSystem measurementSystem,out bool propertyModified)
    {
        propertyModified = false;
        if (!originalConvertedDictionary.TryGetValue((propertyId, measurementSystem), out var values))
        {
            return null;
        }
        // Each caller gets its own Property, so setting Value below leaves the cached converted
        // object untouched.
        var convertedProperty = new Property(values.Item2.Id, values.Item2.Value, values.Item2.UnitOfMeasure,
            values.Item2.ProfileProperty, values.Item2.Range, values.Item2.DisplayPrecision);
        var orgProperty = values.Item1;
        propertyModified = values.Item3;
        // Text that does not parse as a double leaves the copy's Value as the cached converted
        // property's Value.
        double? newValue = ConvertToNumericOrBlank(propertyValue);
        if (newValue != null)
        {
            // For example, an original unit "degreeC", a converted unit "degreeF" and a value "25"
            // give 25 × 1.8 + 32 = 77. That number is then rounded by the converted property's
            // precision or range.
            double? convertedValue = ConvertValue(orgProperty.UnitOfMeasure,
                convertedProperty.UnitOfMeasure, newValue.Value);
            // Each call sets the Value on its own copy of the cached converted object, so it is
            // not shared between callers.
            convertedProperty.Value = TruncateValue(convertedValue, convertedProperty.DisplayPrecision, convertedProperty.Range);
        }

        return convertedProperty;
    }

    /// <summary>
    /// Picks the unit a property should be shown in for a measurement system. A profile-preferred
    /// unit for that system wins. Otherwise every token with a counterpart is swapped, and the
    /// original unit is kept when nothing swaps. A blank unit yields an empty string.
    /// </summary>
    public string GetTargetMeasurementUnit(Property property, MeasurementSystem measurementSystem)
    {
        if (string.IsNullOrWhiteSpace(property.UnitOfMeasure))
        {
            return String.Empty;
        }
        
        // return preferred or convert from UnitOfMeasure
        if (property.ProfileProperty.Type?.PreferredImperialUnits != null && measurementSystem == MeasurementSystem.Imperial)
        {
            return property.ProfileProperty.Type.PreferredImperialUnits;
        }

        if (property.ProfileProperty.Type?.PreferredMetricUnits != null && measurementSystem == MeasurementSystem.Metric)
        {
            return property.ProfileProperty.Type.PreferredMetricUnits;
        }

        // Parse errors from ConvertUnitsToSystem, such as InvalidArgumentException, are not caught
        // here and reach the caller. A unit like "s" has no counterpart, so null comes back and
        // the original unit is returned below.
        string systemUnitOfMeasure = ConvertUnitsToSystem(property.UnitOfMeasure, measurementSystem);
        if (string.IsNullOrWhiteSpace(systemUnitOfMeasure))
        {
            return property.UnitOfMeasure;
        }

        return systemUnitOfMeasure;
    }

    /// <summary>
    /// Trancate Value as per display Precision
    /// </summary>
    /// <param name="property"></param>
    /// <returns></returns>
    public Property TruncatePropertyValue(Property property)
    {
        // A blank value returns null rather than the property.
        if (string.IsNullOrWhiteSpace(property.Value))
        {
            return null;
        }

        // A new Property is built only when rounding changed the text; otherwise the same instance
        // is returned.
        var truncatedValue = TruncateValueOnProperty(property.Value, property);
        if (!truncatedValue.Equals(property.Value))
        {
            return new Property(property.Id, truncatedValue, property.UnitOfMeasure, property.ProfileProperty,
                property.Range, property.DisplayPrecision);
        }

        return property;
    }

    /// <summary>
    /// Rounds value text under the same type filter as ConvertPropertyUnits. Text that is not
    /// numeric, or a property of another type, is returned as given.
    /// </summary>
    public string TruncateValueOnProperty(string value, Property property)
    {
        if(property.ProfileProperty == null)
        {
            Log.Error("Attempt to convert property with no definition");
            return null;
        }
        
        // do not convert non numeric property values
        if (property.ProfileProperty.Type.Type == PropertyType.@double ||
            property.ProfileProperty.Type.Type == PropertyType.Currency ||
            property.ProfileProperty.Type.Type == PropertyType.date ||
            property.ProfileProperty.Type.Type == PropertyType.datetime ||
            property.ProfileProperty.Type.Type == PropertyType.time ||
            property.ProfileProperty.Type.Type == PropertyType.Duration ||
            property.ProfileProperty.Type.Type == PropertyType.integer ||
            property.ProfileProperty.Type.Type == PropertyType.@long ||
            property.ProfileProperty.Type.Type == PropertyType.Numeric)
        {
            // Double.TryParse without a format provider reads the text in the current culture's
            // number format.
            double? convertedValue = ConvertToNumericOrBlank(value);
            if (convertedValue != null)
            {
                return TruncateValue(convertedValue, property.DisplayPrecision,
                    property.Range);
            }
        }

        return value;
    }


    /// <summary>
    /// Formats a number as text in one of three ways, checked in order. Zero or null gives "0". A
    /// display precision rounds to that step's decimal places. Otherwise the value is cut to
    /// RoundingPrecision significant figures, guided by the range's span when a range exists.
    /// </summary>
    public string TruncateValue(double? value, double? displayPrecision, Range range)
    {
        //always return "0" if Value and RangeValue.MinValue are zero - should not converted to baseUnits
        if (value == 0d || value == null)
        {
            return "0";
        }

        // A precision of 0 would make Log10 in RoundToPrecision negative infinity. The raw
        // ToString is returned instead, with no rounding and no stripping of zeroes.
        if (displayPrecision == 0d)
        {
            return value.ToString();
        }

        //if displayPrecision is exist return round to this value
        if (displayPrecision != null)
        {
            // For example, 12.3456 with a precision of 0.01 keeps 2 decimals and gives "12.35";
            // with 5 it keeps none and gives "12".
            return RemoveTrailingZeroes(RoundToPrecision((double)value, (double)displayPrecision));
        }

        // Both branches call the same method; a null range selects the digit-count path, where
        // 12.345678 becomes "12.346".
        return RemoveTrailingZeroes(range != null
            ? RoundToSignificantFigures((double)value, range, RoundingPrecision)
            : RoundToSignificantFigures((double)value, null, RoundingPrecision));
    }

    /// <summary>
    /// Returns a fresh copy of the table entry's factor and dimension, so CalculateConversionData
    /// can replace the copy's fields with powered versions without altering the shared entry. An
    /// unknown name returns null, and the caller then treats the token as unconvertible.
    /// </summary>
    public UnitDefinition GetUnitDefinition(string unitName)
    {
        if(!unitDefinitionDictionary.TryGetValue(unitName, out var definition))
        {
            return null;
        }

        UnitConversionFactor conversionFactorCopy = new UnitConversionFactor(definition.UnitConversionFactor.Multiplier, definition.UnitConversionFactor.Offset);
        Dimension dimensionCopy = new Dimension(
            definition.Dimension.Length,
            definition.Dimension.Mass,
            definition.Dimension.Time,
            definition.Dimension.Temperature,
            definition.Dimension.Angle);

        return new UnitDefinition(conversionFactorCopy, dimensionCopy, definition.Metric, definition.Imperial);
    }
    
    /// <summary>
    /// Parse errors and mismatch exceptions propagate from here; GetConversionFactor is the caller
    /// that catches them.
    /// </summary>
    public UnitConversionFactor GetParsedConversionFactor(string fromUnits, string toUnits)
    {
        //get the conversion data by parsing
        ConversionData fromConversion = GetConversionData(fromUnits);
        ConversionData toConversion = GetConversionData(toUnits);

        //throw an exception if data doesn't match
        CheckConversionDataMatches(fromConversion,toConversion);

        //return the conversion factor after getting it from data
        UnitConversionFactor invertedFrom = fromConversion.UnitConversionFactor.Invert();
        // Mapping back to the base unit uses the inverted source factor, and the target factor is
        // applied on top. Expanded, the multiplier is inv.M × to.M and the offset is to.M × inv.O
        // + to.O. From degreeC (1, 0) to degreeF (1.8, 32), with the inverse again (1, 0), this
        // gives multiplier 1.8 and offset 32.
        return new UnitConversionFactor(
            invertedFrom.Multiplier * toConversion.UnitConversionFactor.Multiplier,
            toConversion.UnitConversionFactor.Multiplier * invertedFrom.Offset + toConversion.UnitConversionFactor.Offset);
    }

    /// <summary>
    /// Strips at most one leading multiplier, trying superscript power, caret power, fraction and
    /// plain number in that order. The order matters because the plain-number pattern would also
    /// match the "10" of "10^3" or the "1" of "1/1000". The rest is split at the first slash, and
    /// denominator tokens get negated powers. For example, "1/1000 km/hr" gives multiplier 0.001
    /// with tokens km and hr, and hr's power is negated.
    /// </summary>
    public ParsedUnits ParseUnits(string unitString)
    {
        ParsedUnits result = new ParsedUnits();

        // do not parse empty strings
        if (string.IsNullOrWhiteSpace(unitString))
        {
            // Blank input yields an empty result without throwing.
            return result;
        }

        string remainder = unitString;

        // see if the unit string starts with a superscript multiplier.
        Match match = SuperscriptMultiplierRegex.Match(remainder);
        if (match.Success)
        {
            //set out the superscript multiplier from the unit string
            remainder = remainder.Substring(match.Groups[0].Length);
            // For "10³ m", the mantissa text is "10", the exponent "³" becomes "3", the multiplier
            // is 10³ = 1000, and " m" remains.
            string superscriptMultiplierString = match.Groups[0].ToString().Trim();

            System.Text.RegularExpressions.Match numberMatch = IntegerRegex.Match(superscriptMultiplierString);
            if (numberMatch.Success)
            {
                //get the mantissa (.i.e.: the number before the superscript operator)
                bool hasMantissa = Int32.TryParse(numberMatch.Groups[0].ToString(), out var mantissa);
                // TryParse fails on an empty or overflowing digit run; that case and a zero both
                // raise the zero-mantissa error.
                if (mantissa == 0 || !hasMantissa)
                {
                    Log.Error("Zero mantissa in superscript multiplier {SuperscriptMultiplierString}", superscriptMultiplierString);
                    throw new InvalidArgumentException(ErrorCode.ZeroMantissaInSuperscriptMultiplier, superscriptMultiplierString, "Zero mantissa in superscript multiplier");
                }
                // A minus belongs only in the exponent, as in "10⁻³" = 0.001; a negative base is
                // rejected.
                if (mantissa < 0)
                {
                    Log.Error("Negative mantissa in superscript multiplier {SuperscriptMultiplierString}", superscriptMultiplierString);
                    throw new InvalidArgumentException(ErrorCode.NegativeMantissaInSuperscriptMultiplier, superscriptMultiplierString, "Negative mantissa in superscript multiplier");
                }

                //get the exponent - which is the rest of the superscript
                string exponentString = ConvertFromSuperscript(superscriptMultiplierString.Substring(numberMatch.Groups[0].Length));
                // ConvertFromSuperscript turns "⁻³" into "-3" before parsing, and a result that is
                // empty or zero raises the zero-exponent error.
                bool hasExponent = Int32.TryParse(exponentString, out var exponent);
                if (exponent == 0 || !hasExponent)
                {
                    Log.Error("Zero exponent in superscript multiplier {SuperscriptMultiplierString}", superscriptMultiplierString);
                    throw new InvalidArgumentException(ErrorCode.ZeroExponentInSuperscriptMultiplier, superscriptMultiplierString, "Zero exponent in superscript multiplier" );
                }
                
                //calculate the multiplier
                result.Multiplier = Math.Pow(mantissa, exponent);
            }
        }
        else
        {
            // strip out multiplier in caret form (for example: 7^4)        
            match = PowerMultiplierRegex.Match(remainder);
            // For "10^-3 m", the mantissa is 10, the exponent is -3, and the multiplier is 0.001.
            if (match.Success)
            {
                //remove the multiplier from the units string
                remainder = remainder.Substring(match.Groups[0].Length);
                string powerMultiplierString = match.Groups[0].ToString().Trim();

                //get the caret sign position in the string
                int caretIndex = powerMultiplierString.IndexOf('^');
                if (caretIndex <= 0 || caretIndex >= powerMultiplierString.Length - 1)
                {
                    throw new InvalidArgumentException(ErrorCode.InvalidCaretPositionInPowerMultiplier, powerMultiplierString, "invalid valid caret position in power multiplier");
                }

                //get the number in the mantissa position before the caret, and HasNumber indicator if worked
                bool hasMantissa = Int32.TryParse(powerMultiplierString.Substring(0, caretIndex), out var mantissa);
                
                //get the number in the exponent position after the caret, and HasNumber indicator if worked
                bool hasExponent = Int32.TryParse(powerMultiplierString.Substring(caretIndex + 1), out var exponent);

                //throw an exception if mantissa or exponent don't have values
                if (mantissa == 0 || !hasMantissa)
                {
                    Log.Error("Zero mantissa in power multiplier {PowerMultiplierString}", powerMultiplierString);
                    throw new InvalidArgumentException(ErrorCode.ZeroMantissaInPowerMultiplier, powerMultiplierString, "Zero mantissa in power multiplier ");
                }
                if (mantissa < 0)
                {
                    Log.Error("Negative mantissa in power multiplier {PowerMultiplierString}", powerMultiplierString );
                    throw new InvalidArgumentException(ErrorCode.NegativeMantissaInPowerMultiplier, powerMultiplierString, "Negative mantissa in power multiplier");
                }
                if (exponent == 0 || !hasExponent)
                {
                    Log.Error("Zero exponent in power multiplier {PowerMultiplierString}", powerMultiplierString);
                    throw new InvalidArgumentException(ErrorCode.ZeroExponentInPowerMultiplier, powerMultiplierString, "Zero exponent in power multiplier ");
                }

                //calculate the multiplier
                result.Multiplier = Math.Pow(mantissa, exponent);
            }
            else
            {
                //strip out fraction multiplier
                match = FractionMultiplierRegex.Match(remainder);
                // Reached only when neither power form matched, so the "10" of "10^3" cannot be
                // read as a fraction or plain number.
                if (match.Success)
                {
                    remainder = remainder.Substring(match.Groups[0].Length);
                    string fracionMultiplierString = match.Groups[0].ToString().Trim();

                    //get the slash position in the fraction
                    int slashIndex = fracionMultiplierString.IndexOf('/');
                    if (slashIndex < 0 || slashIndex >= fracionMultiplierString.Length - 1)
                    {
                        Log.Error("Invalid slash position in fraction multiplier {FractionMultiplierString}", fracionMultiplierString);
                        throw new InvalidArgumentException(ErrorCode.InvalidSlashPositionInFractionMultiplier, fracionMultiplierString, "invalid slash position in fraction multiplier");
                    }

                    // the numberator is before the slash, the denominator after the slash
                    int.TryParse(fracionMultiplierString.Substring(0, slashIndex), out var numerator);
                    // "/100" has nothing before the slash and so reads as 1/100. A numerator that
                    // fails to parse elsewhere stays 0 and raises the zero-numerator error.
                    numerator = (slashIndex == 0) ? 1 : numerator; // leading slash means numerator of 1
                    bool hasDeonominator = Int32.TryParse(fracionMultiplierString.Substring(slashIndex + 1), out var denominator);

                    //throw an exception if numerator or denominator don't have values
                    if (numerator == 0)
                    {
                        Log.Error("Zero numerator in fraction multiplier {FractionMultiplierString}", fracionMultiplierString);
                        throw new InvalidArgumentException(ErrorCode.ZeroNumeratorInFractionMultiplier, fracionMultiplierString, "Zero numerator in fraction multiplier");
                    }
                    if (denominator == 0 || !hasDeonominator)
                    {
                        Log.Error("Zero denominator in fraction multiplier {FractionMultiplierString}", fracionMultiplierString);
                        throw new InvalidArgumentException(ErrorCode.ZeroDenominatorInFractionMultiplier, fracionMultiplierString);
                    }
                    // The double cast keeps 1/1000 from truncating to 0 in integer division; the
                    // result is 0.001.
                    result.Multiplier = (double)numerator / denominator;
                 
                }
                else
                {
                    //get the multiplier before the units (.i.e.: the 1000 in 1000 mg)
                    match = NumberMultiplierRegex.Match(remainder);
                    if (match.Success)
                    {
                        remainder = remainder.Substring(match.Groups[0].Length);
                        
                        //parse the number, make sure there is no zero number
                        bool hasNumber = float.TryParse(match.Groups[0].ToString().Trim(), out var  numberMultiplier);
                        result.Multiplier = numberMultiplier;
                        if (result.Multiplier == 0 || !hasNumber)
                        {
                            Log.Error("Zero multiplier:{Trim}", match.Groups[0].ToString().Trim());
                            throw new InvalidArgumentException(ErrorCode.ZeroMultiplier, match.Groups[0].ToString().Trim());
                        }
                    }
                }
            }
        }

        // find the slash (if any)
        int index = remainder.IndexOf('/');
        // Only the first slash splits the string, so in "m/s/s" the denominator "s/s" reaches
        // ParseUnitsSequence, which throws UnrecognizedUnitName at the second slash.
        if (index >= 0)
        {
            // there are two sub strings - numerator and denominator - one
            // on either side of the slash
            string numerator = remainder.Substring(0, index);
            string denominator = remainder.Substring(index + 1);
            
            //parse numerator broken as UnitsToken array (each Unit with it's power - or power 1 if not defined)
            result.UnitsTokens = ParseUnitsSequence(numerator);
            // An empty numerator such as in "/s" throws UnrecognizedUnitName inside
            // ParseUnitsSequence before this count check.
            if (result.UnitsTokens.Count == 0)
            {
                Log.Error("Invalid units string. There must be valid units in the numerator {UnitString}", unitString);
                throw new InvalidArgumentException(ErrorCode.InvalidUnitsInNumerator, unitString);
            }

            List<UnitsToken> denominators = ParseUnitsSequence(denominator);
            if (denominators.Count == 0)
            {
                Log.Error("Invalid units string. There must be valid units in the denominator {UnitString}", unitString);
                throw new InvalidArgumentException(ErrorCode.InvalidUnitsInDenominator, unitString, "Invalid units string. There must be valid units in the denominator");
            }

            // denominator components go into the units array with negated power.
            foreach (var denom in denominators)
            {
                // For "km/hr", hr is added with its power negated, so CalculateConversionData
                // later raises hr's factor and dimension to that negative power.
                result.UnitsTokens.Add(new UnitsToken(denom.UnitName, -denom.Power));
            }
        }
        else
        {
            // Without a slash the whole remainder is one sequence; "m^2 kg" gives m with power 2
            // and then kg.
            result.UnitsTokens = ParseUnitsSequence(remainder);
        }

        return result;

    }

    /// <summary>
    /// Returns a copy in which every token whose table entry names a counterpart for the system is
    /// swapped to that counterpart with the same power. Unknown tokens, and tokens without a
    /// counterpart, are kept. Null means no token changed.
    /// </summary>
    public ParsedUnits ConvertToSystem(ParsedUnits units, MeasurementSystem system)
    {
        ParsedUnits imperial = new ParsedUnits(units.Multiplier, units.UnitsTokens);
        List<UnitsToken> otherSystemTokens = new List<UnitsToken>();
        bool match = false;
        foreach (var unit in imperial.UnitsTokens)
        {
            UnitDefinition unitDefinition = GetUnitDefinition(unit.UnitName);
            if (unitDefinition != null)
            {
                // A null counterpart, such as for time units, keeps the token as it is.
                string otherSystem = unitDefinition.GetOtherSystemEquivalent(system);
                if (otherSystem != null)
                {
                    match = true;
                    otherSystemTokens.Add(new UnitsToken(otherSystem, unit.Power));
                }
                else
                {
                    otherSystemTokens.Add(unit);
                }
            }
            else
            {
                otherSystemTokens.Add(unit);
            }
        }
        // At least one swap is needed for a result; "s" alone gives null, and
        // GetTargetMeasurementUnit then keeps the original unit.
        if (match)
        {
            imperial.UnitsTokens = otherSystemTokens;
            return imperial;
        }
        return null;
    }

    /// <summary>
    /// Renders parsed units as text. The multiplier appears only when it is not 1. Positive-power
    /// names follow in order, with superscript powers above 1, and then "/" and the denominator
    /// names with their powers made positive. Tokens with power 0 are dropped. For example, m with
    /// power 1 and s with power -2 give "m/s²", and the same tokens with multiplier 1000 give "1000
    /// m/s²".
    /// </summary>
    public string ConvertToUnitString(ParsedUnits parsedUnits)
    {
        string returnString = "";
        if (parsedUnits.Multiplier != 1.0)
        {
            returnString = returnString + parsedUnits.Multiplier + " ";
        }

        List<UnitsToken> denominators = new List<UnitsToken>();
        foreach (var unit in parsedUnits.UnitsTokens)
        {
            if (unit.Power > 0)
            {
                returnString += unit.UnitName;
                if (unit.Power > 1)
                {
                    returnString += ConvertToSuperscript(unit.Power.ToString());
                }
                else
                {
                    // A space separates a name from the next one, while a superscript already ends
                    // a name. m² followed by kg gives "m²kg", which ParseUnitsSequence reads back
                    // as the same two tokens.
                    returnString += " ";
                }
            }
            else if (unit.Power < 0)
            {
                denominators.Add(new UnitsToken(unit.UnitName,unit.Power));
            }
        }
        if (denominators.Count > 0)
        {
            // Trimming drops the last numerator name's trailing space so the slash sits right
            // after it.
            returnString = returnString.Trim();
            if (returnString.Length > 0)
            {
                returnString += "/";
                foreach (var unit in denominators)
                {
                    double power = -unit.Power;
                    if (power > 0)
                    {
                        returnString += unit.UnitName;
                        if (power > 1)
                        {
                            returnString += ConvertToSuperscript(power.ToString());
                        }
                        else
                        {
                            returnString += " ";
                        }
                    }
                }
            }
            else
            {
                // With no numerator, the denominators are written with their negative powers in
                // superscript: s with power -1 alone becomes "s⁻¹".
                foreach (var unit in denominators)
                {
                    returnString += unit.UnitName + ConvertToSuperscript(unit.Power.ToString());
                }
            }
        }
        return returnString.Trim();
    }

    /// <summary>
    /// Parse a string of units and exponents (presented with a carat for the exponent.
    /// It just parses the string so that each unit has a following exponent: 
    /// default exponent of one (1) is used if user does not specify one.
    /// </summary>
    /// <param name="unitsSequence"></param>
    /// <returns></returns>
    public List<UnitsToken> ParseUnitsSequence(string unitsSequence)
    {
        List<UnitsToken> units = new List<UnitsToken>();
        string remainder = unitsSequence;

        bool done = false;
        // Each pass reads one name and then an optional caret or superscript power. Text that does
        // not start with a name after whitespace throws UnrecognizedUnitName, so empty input, "*"
        // or a second "/" throw. "kg m^2 s⁻²" gives kg, then m with power 2, then s with power -2.
        while (!done)
        {
            UnitsToken newToken = new UnitsToken();
            Match match = UnitNameRegex.Match(remainder);
            if (match.Success)
            {
                remainder = remainder.Substring(match.Groups[0].Length);
                newToken.UnitName = match.Groups[0].ToString().Trim();

                // The caret form is tried first and the superscript form only when it fails; both
                // must follow the name directly.
                match = PowerExpressionRegex.Match(remainder);
                if (!match.Success)
                {
                    match = SuperScriptExpressionRegex.Match(remainder);
                }

                //if regex didnt match - set power to 1.0
                if (match.Success)
                {
                    // The matched power text is removed so the next pass starts at the next name.
                    newToken.Power = ConvertPowerToInteger(match.Groups[0].ToString());
                    //remove expression from string
                    remainder = remainder.Substring(match.Groups[0].Length);
                }
            }
            else
            {
                throw new InvalidArgumentException(ErrorCode.UnrecognizedUnitName, remainder);
            }

            units.Add(newToken);
            // The loop stops once only whitespace remains, so trailing spaces do not trigger a
            // failed name match.
            if (string.IsNullOrWhiteSpace(remainder.Trim()))
            {
                done = true;
            }
        }

        return units;
    }

    /// <summary>
    /// Calculates the aggregate conversion data for the given units.  The
    /// aggregate, combined conversion is possible only if all of the components
    /// are conversion possible.  This if any of the components cannot be
    /// converted to target dimension, there is no point in attempting the
    /// conversion. This also serves as a place for units to participate
    /// in semantic checking. For example degreesC cannot be multiplied
    /// by anything, so that is checked here as well.
    /// </summary>
    /// <param name="unitString"></param>
    /// <returns></returns>
    public ConversionData GetConversionData(string unitString)
    {
        // sum up the conversion data for
        var tokenization = ParseUnits(unitString);
        // Parse errors from ParseUnits propagate as exceptions.
        return CalculateConversionData(tokenization);
    }

    /// <summary>
    /// Caches successful factors per exact (from, to) string pair, so "m" and "metre" get separate
    /// entries. Any exception is logged and returns null. A failing pair is not stored and is
    /// parsed again on each call.
    /// </summary>
    public UnitConversionFactor GetConversionFactor(string fromUnits, string toUnits)
    {
        try
        {
            if (conversionFactors.ContainsKey((fromUnits, toUnits)))
            {
                conversionFactors.TryGetValue((fromUnits, toUnits), out var val);
                return val;
            }

            UnitConversionFactor conversionFactor = GetParsedConversionFactor(fromUnits, toUnits);
            // TryAdd leaves an entry already stored by another thread in place; both hold a factor
            // for the same pair.
            conversionFactors.TryAdd((fromUnits, toUnits), conversionFactor);
            
            return conversionFactor;
        }
        catch (Exception e)
        {
            Log.Error(e, "Error converting units from {FromUnits} to {ToUnits} with exception", fromUnits, toUnits);
            return null;
        }
    }

    public List<double> ConvertValues(string fromUnits, string toUnits, List<double> values)
    {
        UnitConversionFactor conversionFactor = GetConversionFactor(fromUnits, toUnits);
        if (conversionFactor != null)
        {
            // Each value x becomes x × Multiplier + Offset; 20 from degreeC to degreeF gives 68.
            // Null means the factor could not be built.
            return values
                .Select(x => x * conversionFactor.Multiplier + conversionFactor.Offset)
                .ToList();
        }

        return null;
    }
    
    /// <summary>
    /// Method to calculate values from validation  limits/change values 
    /// </summary>
    /// <param name="conversionFactor"></param>
    /// <param name="values"></param>
    /// <returns></returns>
    
    public List<double> ConvertValuesFromFactor(UnitConversionFactor conversionFactor, List<double> values)
    {
        // Same mapping as ConvertValues but with a factor the caller already holds, so no parsing
        // or cache lookup happens.
        return values
            .Select(x => x * conversionFactor.Multiplier + conversionFactor.Offset)
            .ToList();
    }

    /// <summary>
    /// Method to calculate values from validation  limits/change values excluding offset 
    /// </summary>
    /// <param name="conversionFactor"></param>
    /// <param name="values"></param>
    /// <returns></returns>
    public List<double> ConvertChangesFromFactor(UnitConversionFactor conversionFactor, List<double> values)
    {
        // Differences and step sizes carry no offset: a difference of 10 °C is 18 °F, not 50.
        return values
            .Select(x => x * conversionFactor.Multiplier)
            .ToList();
    }

    public double? ConvertValue(string fromUnits, string toUnits, double value)
    {
        List<double> input = new List<double> { value };
        List<double> result = ConvertValues(fromUnits, toUnits, input);

        // The list holds one element whenever a factor exists, so null here only signals a
        // conversion failure.
        if (result != null && result.Any())
        {
            return result[0];
        }
        return null;
    }

    public string ConvertUnitsToSystem(string fromUnits, MeasurementSystem measurementSystem)
    {
        // Parse errors throw here, and a null from ConvertToSystem means no token had a
        // counterpart, which the caller reads as "keep the original unit".
        ParsedUnits parsedUnits = ParseUnits(fromUnits);
        ParsedUnits convertedUnits = ConvertToSystem(parsedUnits, measurementSystem);

        if(convertedUnits == null)
        {
            return null;
        }

        // the converted parsed units has the multiplier set to the conversion
        // factor from the source parsed units object.  This is erroneous in 
        // the conversion to a parsed unit, so it is reset to one to not
        // mislead the recipient.

        convertedUnits.Multiplier = 1.0;
        return ConvertToUnitString(convertedUnits);
    }



    //UTILS METHODS 
    
    /// <summary>
    /// Removes trailing zeroes from a numeric value string.
    /// </summary>
    private string RemoveTrailingZeroes(string value)
    {
        // if it ends in zero and is in the form x.xxx0 or x.xxx00 or xx.xx00
        // will 'pare down' the trailing zeroes - this can happen as a result of
        // multiplying the value by the conversion factor.
        if (value.IndexOf('.') > -1)
        {
            int index = value.Length;
            // The index > 1 test stops the scan before the first character, so at least one
            // character always remains.
            while (value.Substring(index - 1, 1).Equals("0") && index > 1)
            {
                index--;
            }
            if (value.Substring(index - 1, 1).Equals("."))
            {
                index--;
            }
            return value.Substring(0, index);
        }
        return value;
    }
    
    /// <summary>
    /// Round a value to a precision
    /// </summary>
    /// <param name="orgValue"></param>
    /// <param name="precision"></param>
    /// <returns></returns>
    private string RoundToPrecision(double orgValue, double precision)
    {
        // find the number of decimal places by taking the log10 of the precision
        int decimalplace = (int)Math.Max(0, -Math.Floor(Math.Log10(precision)));

        // round the number of decimal places.
        orgValue = Math.Round(orgValue, decimalplace);

        return orgValue.ToString();
    }

    /// <summary>
    /// Rounds the given values to desired number of significant
    /// figures. This round function is to correct the issue with
    /// the round function of .NET that can return long-digit 
    /// numbers sometimes.
    /// </summary>
    /// <param name="originalValue"></param>
    /// <param name="sigFigs"></param>
    /// <returns></returns>
    private string RoundToSignificantFigures(double originalValue, Range range, int sigFigs)
    {
        string newValue;
        // Zero never arrives here because TruncateValue returns "0" first, which keeps Log10 away
        // from zero.
        if(range == null)
        {
            // A value with at least sigFigs integer digits is rounded to a whole number: 123456.7
            // has floor(log10) = 5, which is at least 5, so it becomes 123457.
            if (Math.Floor(Math.Log10(Math.Abs(originalValue))) >= sigFigs)
            {
                newValue = Math.Round(originalValue, 0).ToString();
            }
            else
            {
                int currValue = originalValue.ToString().IndexOf(".");

                if (currValue > -1)
                {
                    // Decimals are sigFigs minus the length of the text before the '.', and that
                    // text includes a minus sign. 12.345678 keeps 3 decimals and gives 12.346, and
                    // -1.23456 also keeps 3 and gives -1.235.
                    int prefix = originalValue.ToString().Substring(0, currValue).Length;
                    int remainingFigures = Math.Max(0, sigFigs - prefix);
                    newValue = Math.Round(originalValue, remainingFigures).ToString();
                }
                else
                {
                    newValue = originalValue.ToString();
                }
            }
        }
        else
        {
            // With a range, the digit count of floor(max − min), or of the single bound present,
            // decides the decimals. A maximum that fails to parse counts as 0, so when neither
            // bound parses the difference is "0".
            string difference = "";
            bool hasMinValue = double.TryParse(range.MinValue, out var minValue);

            if (double.TryParse(range.MaxValue, out var maxValue) && hasMinValue)
            {
                difference = Math.Floor(maxValue - minValue).ToString();
            }
            else if(hasMinValue)
            {
                difference = Math.Floor(minValue).ToString();
            }
            else
            {
                difference = Math.Floor(maxValue).ToString();
            }

            // A span under 1 keeps sigFigs decimals. A span with fewer digits keeps sigFigs + 1 −
            // digits, so a range of 0 to 100 gives "100" and 3 decimals, turning 12.3456789 into
            // 12.346. A span of sigFigs digits or more rounds to whole numbers.
            if(difference.Equals("0"))
            {
                newValue = Math.Round(originalValue, sigFigs).ToString();
            }
            else if(difference.Length < sigFigs)
            {
                newValue = Math.Round(originalValue, sigFigs + 1 - difference.Length).ToString();
            }
            else
            {
                newValue = Math.Round(originalValue, 0).ToString();
            }
        }
        return newValue;
    }

    /// <summary>
    /// Returns null for null, blank or non-numeric text, parsed in the current culture.
    /// </summary>
    private double? ConvertToNumericOrBlank(string value)
    {
        bool result = Double.TryParse(value, out var convertedValue);
        if (result)
        {
            return convertedValue;
        }

        return null;
    }

    /// <summary>
    /// converts power - from a string (potentially subscript) to integer
    /// </summary>
    /// <param name="power"></param>
    /// <returns></returns>
    private int ConvertPowerToInteger(string power)
    {
        // The caret form parses the text after the caret, and the superscript form is translated
        // to ASCII first. "^-2" and "⁻²" both give -2, and text that fails to parse gives 0.
        if(power.Substring(0, 1) == "^")
        {
            Int32.TryParse(power.Substring(1), out var val);
            return val;
        }

        Int32.TryParse(ConvertFromSuperscript(power), out var subVal);
        return subVal;
    }

    private string ConvertFromSuperscript(string superscript)
    {
        // Each superscript sign and digit is replaced with its ASCII form one by one, and other
        // characters pass through; "⁻¹²" becomes "-12".
        StringBuilder superscriptString = new StringBuilder(superscript);

        superscriptString.Replace("⁺", "+");
        superscriptString.Replace("⁻", "-");
        superscriptString.Replace("⁰", "0");
        superscriptString.Replace("¹", "1");
        superscriptString.Replace("²", "2");
        superscriptString.Replace("³", "3");
        superscriptString.Replace("⁴", "4");
        superscriptString.Replace("⁵", "5");
        superscriptString.Replace("⁶", "6");
        superscriptString.Replace("⁷", "7");
        superscriptString.Replace("⁸", "8");
        superscriptString.Replace("⁹", "9");

        return superscriptString.ToString().ToLower();
    }
    private string ConvertToSuperscript(string numberString)
    {
        // The reverse mapping, used by ConvertToUnitString for powers: "-2" becomes "⁻²".
        // Characters outside signs and digits stay, apart from lowering.
        StringBuilder returnString = new StringBuilder(numberString);

        returnString.Replace("+", "⁺");
        returnString.Replace("-", "⁻");
        returnString.Replace("0", "⁰");
        returnString.Replace("1", "¹");
        returnString.Replace("2", "²");
        returnString.Replace("3", "³");
        returnString.Replace("4", "⁴");
        returnString.Replace("5", "⁵");
        returnString.Replace("6", "⁶");
        returnString.Replace("7", "⁷");
        returnString.Replace("8", "⁸");
        returnString.Replace("9", "⁹");

        return returnString.ToString().ToLower();
    }

    /// <summary>
    /// Sum up our findings - running total of conversion factors and set-ness,
    /// The union of all "unconvertible" units is also calculated here.
    /// </summary>
    /// <param name="tokenization"></param>
    /// <returns></returns>
    private ConversionData CalculateConversionData(ParsedUnits tokenization)
    {
        ConversionData data = new ConversionData();
        data.UnitConversionFactor = null;
        data.Dimension = null;
        data.UnconvertibleUnits = new List<UnitsToken>();

        foreach (var token in tokenization.UnitsTokens)
        {
            UnitDefinition definition = GetUnitDefinition(token.UnitName);
            if (definition != null)
            {
                if (token.Power != 1)
                {
                    // Power replaces the fields on the copy returned by GetUnitDefinition, so the
                    // shared table entry keeps its unpowered factor.
                    definition.UnitConversionFactor = definition.UnitConversionFactor.Power(token.Power);
                    definition.Dimension = definition.Dimension.Power(token.Power);
                }

                // The first known token seeds the totals, and later ones are combined in, so token
                // order within the string follows the order of Combine calls.
                if (data.UnitConversionFactor == null)
                {
                    data.UnitConversionFactor = definition.UnitConversionFactor;
                }
                else
                {
                    data.UnitConversionFactor = data.UnitConversionFactor.Combine(definition.UnitConversionFactor);
                }

                if (data.Dimension == null)
                {
                    data.Dimension = definition.Dimension;
                }
                else
                {
                    data.Dimension = data.Dimension.Combine(definition.Dimension);
                }
            }
            else
            {
                data.UnconvertibleUnits.Add(token);
            }
        }

        if (data.UnitConversionFactor == null)
        {
            data.UnitConversionFactor = new UnitConversionFactor();
        }

        if (data.Dimension == null)
        {
            data.Dimension = new Dimension();
        }

        // weave this in to the conversion factor
        data.UnitConversionFactor.Multiplier = data.UnitConversionFactor.Multiplier / tokenization.Multiplier;

        return data;
    }

    /// <summary>
    /// Two unit strings are convertible only when their dimensions are Equal and their
    /// unconvertible tokens match one for one by name and power. "item/m" and "item/ft" pass, while
    /// "item/m" and "box/ft" fail on the name. Each kind of mismatch throws
    /// InvalidArgumentException with its own ErrorCode.
    /// </summary>
    private void CheckConversionDataMatches(ConversionData fromConversion, ConversionData toConversion)
    {
        // check conversion data 
        // this will throw exceptions if conversion data doesn't match
        // (we don't think of them as 'exceptions' because they are used
        // as return types back to a caller.  Error codes are thus
        // define for each case where the data doesn't match

        // check dimension
        if (!fromConversion.Dimension.Equals(toConversion.Dimension))
        {
            Log.Error("fromConversion.Dimension {S} != toConversion.Dimension {ToString1}", fromConversion.Dimension.ToString(), toConversion.Dimension.ToString());
            throw new InvalidArgumentException(ErrorCode.DimensionMismatch, "Dimension");
        }

        // Sorting both lists by name aligns them, so "item box" and "box item" compare equal.
        List<UnitsToken> fromUnconvertibles = fromConversion.UnconvertibleUnits.OrderBy(x => x.UnitName).ToList();
        List<UnitsToken> toUnconvertibles = toConversion.UnconvertibleUnits.OrderBy(x => x.UnitName).ToList();

        // check # elements in unconvertibles
        if (fromUnconvertibles.Count != toUnconvertibles.Count)
        {
            Log.Error("fromUnconvertibles.Count {FromUnconvertiblesCount} != toUnconvertibles.Count {ToUnconvertiblesCount}", fromUnconvertibles.Count, toUnconvertibles.Count);
            throw new InvalidArgumentException(ErrorCode.UnconvertibleUnitsCountMismatch,"UnconvertibleUnits");
        }

        // After the count check the lists have equal length, so index i is valid on both sides.
        for (int i = 0; i < fromUnconvertibles.Count; i++)
        {
            //check unconvertable unit names
            if (!String.Equals(fromUnconvertibles[i].UnitName, toUnconvertibles[i].UnitName))
            {
                Log.Error("fromUnconvertibles[i].UnitName {UnitName} != toUnconvertibles[i].UnitName {S}", fromUnconvertibles[i].UnitName, toUnconvertibles[i].UnitName);
                throw new InvalidArgumentException(ErrorCode.UnconvertibleUnitsUnitNameMismatch, "UnitName");
            }

            //check unconvertable unit powers
            if (fromUnconvertibles[i].Power != toUnconvertibles[i].Power)
            {
                Log.Error("fromUnconvertibles[i].Power {Power} != toUnconvertibles[i].Power {D}", fromUnconvertibles[i].Power, toUnconvertibles[i].Power);
                throw new InvalidArgumentException(ErrorCode.UnconvertibleUnitsPowerMismatch, "Power");
            }
        }
    }
}
