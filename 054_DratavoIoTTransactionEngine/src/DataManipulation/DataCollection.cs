/*
 * Pulls single values and arrays out of a JSON object by key and returns them as strings,
 * normalising numeric ones for a given BasicType. CollectItem and CollectList look up the key,
 * require JSON primitives and trim the text. When the JSON holds a string and the type is numeric,
 * they pass the text to ProcessNumericProperty, which keeps only its leading numeric prefix.
 * TryParseNumericValue then parses that prefix as the target type and writes it back in invariant
 * culture, so "  42abc" as Int32 comes out as "42". Every failure logs a warning and returns
 * false.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using log4net;
using Newtonsoft.Json.Linq;
using Dratavo.IoT.Common.DataTypes;

namespace Dratavo.IoT.TransactionEngine.DataManipulation
{
    public static class DataCollection
    {

        private static readonly ILog Log =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


        /// <summary>
        /// Success with an empty value is possible. A JSON null passes TokenExists, its string cast
        /// gives null, which becomes "", and it skips numeric handling because its type is not
        /// String. JSON numbers and booleans are returned as their plain string conversion, without
        /// numeric checks.
        /// </summary>
        public static bool CollectItem(JObject pToken, string id, BasicType type, out string value)
        {
            value = string.Empty;
            if (!TokenExists(pToken, id))
            {
                Log.Warn($"Data collection: failed to find token with id:{id}");
                return false;
            }

            JToken jToken = pToken?[id];
            if (!(jToken is JValue token))
            {
                Log.Warn($"Data collection: invalid type at token id:{id}");
                return false;
            }

            value = ((string)token)?.Trim() ?? string.Empty;

            // True when the token is not a JSON string, when the type is not numeric, or when the
            // numeric prefix parses; in the last case value is replaced by the normalised number.
            if (token.Type != JTokenType.String
                || !IsNumericProperty(type) 
                || ProcessNumericProperty(value.AsSpan(), type, out value))
                return true;

            Log.Warn($"Data collection: failed to retrieve numeric property value at token id:{id}");
            return false;

        }

        /// <summary>
        /// An empty array succeeds with an empty list. On failure, values keeps the items added so
        /// far.
        /// </summary>
        public static bool CollectList(JObject pToken, string id, BasicType type, out List<string> values)
        {
            values = null;

            if (!TokenExists(pToken, id))
            {
                Log.Warn($"Data collection: failed to find token with id:{id}");
                return false;
            }

            JToken jToken = pToken?[id];
            if (!(jToken is JArray tokens))
            {
                Log.Warn($"Data collection: invalid type at token id:{id}");
                return false;
            }

            values = new List<string>();
            // Decided from the first element only and then applied to every element. An array that
            // starts with a string has its number elements parsed too, and one that starts with a
            // number has none of its elements parsed.
            var isNumericProperty = tokens.FirstOrDefault()?.Type == JTokenType.String && IsNumericProperty(type);

            foreach (var item in tokens)
            {
                // A nested object or array anywhere in the list fails the whole list.
                JValue token  = item as JValue;

                if (token == null)
                {
                    Log.Warn($"Data collection: invalid item type in token id:{id}");
                    return false;
                }

                var value = ((string)token)?.Trim() ?? string.Empty;

                if (isNumericProperty && !ProcessNumericProperty(value.AsSpan(), type, out value))
                {
                    Log.Warn($"Data collection: failed to retrieve numeric property value at token id:{id}");
                    return false;
                }

                values.Add(value);
            }

            return true;
        }



        public static bool TokenExists(JObject token, string id)
        {
            // Only a missing key or a null object gives false; a key holding JSON null counts as
            // present.
            return token?[id] != null;
        }

        public static bool IsNumericProperty(BasicType type)
        {
            return type == BasicType.Int16 ||
                   type == BasicType.UInt16 ||
                   type == BasicType.Int32 ||
                   type == BasicType.UInt32 ||
                   type == BasicType.Int64 ||
                   type == BasicType.UInt64 ||
                   type == BasicType.Single ||
                   type == BasicType.Double;

        }

        /// <summary>
        /// Scans from the start, optionally past one leading minus, and keeps the prefix up to the
        /// first character that isn't allowed. A minus is skipped only for signed integer and
        /// floating types, so for unsigned types "-5" yields an empty prefix and fails. A single
        /// '.' is allowed only for Single and Double. Empty input returns false at once.
        /// </summary>
        public static bool ProcessNumericProperty(ReadOnlySpan<char> propertyValue, BasicType type, out string value)
        {
            value = string.Empty;

            if (propertyValue.Length == 0)
                return false;

            string extractedNumber = string.Empty;
            // Despite the name, this only enables the decimal point; signed integer types leave it
            // false.
            var isSignedType = false;
            int index = 0;
            var seenDecimal = false;

            switch (type)
            {
                case BasicType.Int16:
                case BasicType.Int32:
                case BasicType.Int64:
                    index = propertyValue[0] == '-' ? 1 : 0;
                    break;
                case BasicType.Single:
                case BasicType.Double:
                    index = propertyValue[0] == '-' ? 1 : 0;
                    isSignedType = true;
                    break;
            }

            // Example for Double: "12.5kg" reads digits, sets seenDecimal at '.', and at 'k' (i =
            // 4) takes "12.5". "1.2.3" stops at the second '.' and gives "1.2".
            for (var i = index; i < propertyValue.Length; i++)
            {
                if (isSignedType && propertyValue[i] == '.' && !seenDecimal)
                    seenDecimal = true;
                else if (char.IsDigit(propertyValue[i]))
                {
                    // A digit in the last position means the whole text, sign included, is
                    // numeric, e.g. "-7" for Int16. If the text ends on the '.' or is only a
                    // skipped minus, extractedNumber stays empty and the parse below fails.
                    if (i == propertyValue.Length - 1)
                        extractedNumber = propertyValue.ToString();
                }
                else
                {
                    extractedNumber = propertyValue.Slice(0, i).ToString();
                    break;
                }
            }

            return TryParseNumericValue(extractedNumber, type, out value);
        }

        /// <summary>
        /// Integer types parse with the default style and current culture. Single and Double use
        /// invariant culture with exponents and thousands separators allowed. All results are
        /// rewritten in invariant culture. Out-of-range text such as "70000" for Int16 fails, logs
        /// a warning and returns false.
        /// </summary>
        public static bool TryParseNumericValue(string item, BasicType type, out string value)
        {
            value = string.Empty;
            switch (type)
            {
                case BasicType.Int16:
                    if (short.TryParse(item, out var result1))
                    {
                        value = result1.ToString(CultureInfo.InvariantCulture);
                        return true;
                    }
                    break;
                case BasicType.UInt16:
                    if (ushort.TryParse(item, out var result2))
                    {
                        value = result2.ToString(CultureInfo.InvariantCulture);
                        return true;
                    }
                    break;
                case BasicType.Int32:
                    if (int.TryParse(item, out var result3))
                    {
                        value = result3.ToString(CultureInfo.InvariantCulture);
                        return true;
                    }
                    break;
                case BasicType.UInt32:
                    if (uint.TryParse(item, out var result4))
                    {
                        value = result4.ToString(CultureInfo.InvariantCulture);
                        return true;
                    }
                    break;
                case BasicType.Int64:
                    if (long.TryParse(item, out var result5))
                    {
                        value = result5.ToString(CultureInfo.InvariantCulture);
                        return true;
                    }
                    break;
                case BasicType.UInt64:
                    if (ulong.TryParse(item, out ulong result6))
                    {
                        value = result6.ToString(CultureInfo.InvariantCulture);
                        return true;
                    }
                    break;
                case BasicType.Single:
                    if (float.TryParse(item, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float result7))
                    {
                        value = result7.ToString(CultureInfo.InvariantCulture);
                        return true;
                    }
                    break;
                case BasicType.Double:
                    if (double.TryParse(item, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double result8))
                    {
                        value = result8.ToString(CultureInfo.InvariantCulture);
                        return true;
                    }
                    break;
                // Non-numeric types return false without the warning below.
                default:
                    return false;
            }

            Log.Warn($"Failed to convert {item} to type {type}");

            return false;
        }
    }
}
