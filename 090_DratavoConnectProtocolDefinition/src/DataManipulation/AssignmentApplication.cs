/*
 * Writes action inputs and fixed constants into a JSON message template, changing it in place.
 * ApplyAssignments on a send message applies every constant assignment first. Then, only when an
 * action is given, it applies each user assignment, taking the value from the action's matching
 * input or from the assignment's default. Both routes meet in Assign, which splits the path, walks
 * down the nested objects, and passes the last segment to AssignJsonNode (compound or array types,
 * value parsed as JSON) or AssignJValue (simple types, value converted by TryGetTypedValue).
 * Missing targets, conversion failures and JSON parse failures are logged and leave the template's
 * existing value in place.
 */
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.Common.Definitions.ParsingUtilities;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.ProtocolDefinitions.Parser;
using Dratavo.Connect.SemanticEngine.Models.Data;
using System;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.Connect.ProtocolDefinitions.Loader.DataManipulation
{
    public static class AssignmentApplication
    {
        private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Constants are written before user assignments, so when both target the same path the
        /// user value is the one that remains. With a null action, the user assignments are skipped
        /// and their template values stay as they are.
        /// </summary>
        public static void ApplyAssignments(this SendMessage send, JsonObject token, Action action)
        {
            send.ConstantAssignment.ForEach(x => ApplyAssignments(x, token, false));
            if (action != null)
            {
                send.UserAssignment.ForEach(x => ApplyAssignments(x, token, action));
            }
        }
        /// <summary>
        /// Chooses the value and the optional flag for one user assignment. Only the first value of
        /// an input is used. The optional flag comes from the input, not the assignment, and is
        /// true when the input is missing, so a null value then removes the property instead of
        /// writing it.
        /// </summary>
        private static void ApplyAssignments(this UserAssignment assignment, JsonObject token, Action action)
        {
            // An absent name leaves inputValue null, which selects the first branch below.
            bool hasArgument = action.Inputs.TryGetValue(assignment.actionArgName, out ActionInput inputValue);

            string value;
            if (inputValue == null)
            {
                var message = $"No input provided for input:{assignment.actionArgName}";
                if (assignment.optional)
                {
                    Log.Information(message);
                    value = null;
                }
                else
                {
                    Log.Warning(message);
                    // A required assignment with no input falls back to its default. If that
                    // default is null, the property is removed, because the optional flag passed
                    // on is true.
                    value = assignment.defaultValue;
                }
            }
            else if (inputValue.Optional)
            {
                // An optional input with no values yields null with no fallback to the default, so
                // the property is removed downstream.
                value = inputValue.Values?.Value.FirstOrDefault();
            }
            else
            {
                // A required input whose Values is null or empty falls back to the assignment's
                // default.
                value = inputValue.Values?.Value.FirstOrDefault() ?? assignment.defaultValue;
            }

            Assign(assignment.path, value, token, assignment.Type, inputValue?.Optional ?? true, assignment.IsArray);
        }

        /// <summary>
        /// Callers pass optional=false for constants, so a null constant value never removes the
        /// target property.
        /// </summary>
        private static void ApplyAssignments(this ConstantAssignment constant, JsonObject token, bool optional)
        {
            Assign(constant.path, constant.value, token, constant.Type, optional);
        }

        /// <summary>
        /// Example: a path of segments a, b, c moves token to token[a], then to token[a][b], and c
        /// becomes the key that is assigned. Only the local token reference moves; the writes land
        /// in the caller's nested objects.
        /// </summary>
        private static void Assign(string path, string value, JsonObject token, PropertyType type, bool optional, bool isArray = false)
        {
            var splits = path.Split(PropertyHelper.GetPropertyPathSeperator());
            // The assignment could be for a simple-type in a compound type
            // So we want to navigate to the compound type, 
            // so we can assign the simple-type by the final split node
            for (int i = 0; i < splits.Length - 1; ++i)
            {
                // A missing segment, or one holding an array, a plain value or null, stops the
                // whole assignment. No intermediate objects are created.
                if (token[splits[i]] is not JsonObject jObject)
                {
                    Log.Warning("Failed to find valid token:{Split} for assignment with path:{Path}", splits[i], path);
                    return;
                }

                token = jObject;
            }

            // The value is being assigned to a compound-type, 
            // So we want the node to be defined by the Json-string
            if (CompoundDataType.IsCompoundDataType(type) || isArray)
            {
                // IsArray forces JSON parsing even when the element type is simple, so array
                // values must arrive as JSON text.
                AssignJsonNode(path, value, token, splits, optional, isArray);
            }
            else
            {
                AssignJValue(path, value, token, splits, type, optional);
            }
        }

        private static void AssignJValue(string path, string value, JsonObject token, string[] splits, PropertyType type, bool optional)
        {
            // The key must already exist in the template. A key holding JSON null still counts as
            // present here, unlike in AssignJsonNode.
            if (!token.TryGetPropertyValue(splits[splits.Length - 1], out var jToken))
            {
                Log.Warning("Failed to find valid token:{Split} for assignment with path:{Path}", splits[splits.Length - 1], path);
                return;
            }

            // Only null removes the property here; an empty string is still passed on to
            // conversion.
            if (optional && value == null)
            {
                token.Remove(splits[splits.Length - 1]);
                return;
            }

            // When conversion fails, the error is logged inside TryGetTypedValue and the template
            // keeps its previous value.
            if (TryGetTypedValue(value, type, out var typedValue))
            {
                // The stored node holds the converted value rather than the input text, except for
                // ipv4, ipv6 and string, which keep the original text.
                token[splits[splits.Length - 1]] = JsonValue.Create(typedValue);
            }
        }

        private static void AssignJsonNode(string path, string value, JsonObject token, string[] splits, bool optional, bool isArray)
        {
            try
            {
                // The indexer returns null both for a missing key and for JSON null, so a compound
                // target needs a non-null placeholder. Arrays skip this check and can create the
                // key.
                if (!isArray && token[splits[^1]] is null)
                {
                    Log.Warning("Failed to find valid token:{Split} for assignment with path:{Path}", splits[splits.Length - 1], path);
                    return;
                }

                // Unlike AssignJValue, an empty string also counts as absent here and removes the
                // property.
                if (optional && string.IsNullOrEmpty(value))
                {
                    token.Remove(splits[^1]);
                    return;
                }
                
                // Reached only for non-optional assignments, where a missing value is logged and
                // the template is left unchanged.
                if (value == null)
                {
                    Log.Warning("No value for required assignment with path:{Path}", path);
                    return;
                }

                if (isArray)
                {
                    // A null value with optional false is logged above and never reaches Parse.
                    token[splits[^1]] = JsonNode.Parse(value);    
                }
                else
                {
                    // Example: the text {"x":1} becomes a JSON object node, while plain text such
                    // as abc throws a JsonException, which is caught below.
                    token[splits[^1]] = JsonNode.Parse(value);
                }
            }
            catch (JsonException ex)
            {
                // Only JSON parse errors are caught; the template keeps its previous node.
                Log.Error(ex, "The give string value: {Value} is not a valid Json object string!", value);
            }
        }

        /// <summary>
        /// Converts text to a CLR value for the given property type and logs an error on failure.
        /// The numeric and time overloads used here follow the current culture, while dates use a
        /// fixed culture.
        /// </summary>
        private static bool TryGetTypedValue(string value, PropertyType type, out object typedValue)
        {
            typedValue = null;
            bool success = false;
            switch (type)
            {
                case PropertyType.@byte:
                    // Example: "300" fails because a byte holds 0 to 255, so the target keeps its
                    // old value.
                    success = byte.TryParse(value, out var b);
                    typedValue = b;
                    break;
                case PropertyType.@short:
                    success = short.TryParse(value, out var i16);
                    typedValue = i16;
                    break;
                case PropertyType.unsignedshort:
                    success = ushort.TryParse(value, out var u16);
                    typedValue = u16;
                    break;
                case PropertyType.integer:
                    success = int.TryParse(value, out var i32);
                    typedValue = i32;
                    break;
                case PropertyType.unsignedinteger:
                    success = uint.TryParse(value, out var u32);
                    typedValue = u32;
                    break;
                case PropertyType.@long:
                    success = long.TryParse(value, out var i64);
                    typedValue = i64;
                    break;
                case PropertyType.unsignedlong:
                    success = ulong.TryParse(value, out var u64);
                    typedValue = u64;
                    break;
                case PropertyType.@float:
                    success = float.TryParse(value, out var f);
                    typedValue = f;
                    break;
                case PropertyType.@double:
                    success = double.TryParse(value, out var d);
                    typedValue = d;
                    break;
                case PropertyType.boolean:
                    success = bool.TryParse(value, out var bo);
                    typedValue = bo;
                    break;
                case PropertyType.ipv4:
                    // The text must parse as an address of the right family, but the original
                    // string is what gets stored.
                    success = IPAddress.TryParse(value, out var ipv4) && ipv4.IsIpv4Address();
                    typedValue = value;
                    break;
                case PropertyType.ipv6:
                    success = IPAddress.TryParse(value, out var ipv6) && ipv6.IsIpv6Address();
                    typedValue = value;
                    break;
                case PropertyType.@string:
                    success = true;
                    typedValue = value;
                    break;
                case PropertyType.time:
                    success = TimeSpan.TryParse(value, out var timeSpan);
                    typedValue = timeSpan;
                    break;
                case PropertyType.datetime:
                case PropertyType.date:
                    // The culture is fixed so date text is read with en-US conventions whatever
                    // the machine settings are. Both date and datetime become a DateTimeOffset.
                    var culture = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
                    System.Globalization.DateTimeStyles styles = System.Globalization.DateTimeStyles.None;

                    success = DateTimeOffset.TryParse(value, culture, styles, out var dateTime);
                    typedValue = dateTime;
                    break;
                case PropertyType.uuid:
                    success = Guid.TryParse(value, out var guid);
                    typedValue = guid;
                    break;
                case PropertyType.uri:
                    // Only absolute URIs are accepted; relative ones fail.
                    success = Uri.TryCreate(value, UriKind.Absolute, out var uri);
                    typedValue = uri;
                    break;
                case PropertyType.bytes:
                    try
                    {
                        // Invalid base64 or a null value makes the conversion throw, which is
                        // caught below and turned into failure.
                        typedValue = Convert.FromBase64String(value);
                        success = true;
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "Error while converting from base64 string to bytes");
                        success = false;
                    };
                    break;
            }
            // Property types not listed in the switch also arrive here with success false and are
            // reported as a conversion failure.
            if (!success)
            {
                Log.Error("Cannot convert {Value} to type {S}", value, type.ToString());
            }

            return success;
        }
    }
}
