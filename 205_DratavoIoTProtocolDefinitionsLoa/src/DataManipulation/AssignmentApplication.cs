/*
 * Writes values into a JSON message template in place. For a SendMessage, constant assignments run
 * first. User assignments run next, and only when an action is given; their values come from the
 * action's named inputs, so a user value at the same path replaces a constant one. Each
 * assignment's path is split into segments: Assign descends through every segment but the last as
 * nested JsonObjects, then writes or removes the last property. Compound types and arrays take the
 * value parsed as a JSON node, while simple types are converted by TryGetTypedValue and stored as
 * a JsonValue. Most failures are logged and leave that property unchanged.
 */
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Definitions.DataTypes;
using Dratavo.IoT.Common.Definitions.ParsingUtilities;
using Dratavo.IoT.Common.Logging.CompileTime;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;
using Dratavo.IoT.ProtocolDefinitions.Parser;
using Dratavo.IoT.SemanticEngine.Models.Data;
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using Action = Dratavo.IoT.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.IoT.ProtocolDefinitions.Loader.DataManipulation
{
    public static class AssignmentApplication
    {
        /// <summary>
        /// Logger tied to this class's type, which is found by reflection.
        /// </summary>
        private static readonly Serilog.ILogger Log = new Common.Logging.LazyLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public static void ApplyAssignments(this SendMessage send, JsonObject token, Action action)
        {
            // Constants are always applied as non-optional and before user values, so a null or
            // empty constant never removes its property.
            send.ConstantAssignment.ForEach(x => x.ApplyAssignments(token, false));
            // Without an action there are no inputs, so user assignments are skipped and their
            // paths keep the template's values.
            if (action != null)
            {
                send.UserAssignment.ForEach(x => x.ApplyAssignments(token, action));
            }
        }

        /// <summary>
        /// Resolves the value for one action argument. With no input and an optional assignment,
        /// the value is null and the property is removed. With no input and a non-optional
        /// assignment, a warning is logged and the default is used; a null default then also
        /// removes the property, since a missing input counts as optional. With an input, its first
        /// value is used, or the default when it has none, unless the input itself is optional.
        /// </summary>
        private static void ApplyAssignments(this UserAssignment assignment, JsonObject token, Action action)
        {
            // A missing key leaves input null, which the branch below handles.
            action.Inputs.TryGetValue(assignment.actionArgName, out var input);
            string value;
            if (input == null)
            {
                var message = "No input provided for input:" + assignment.actionArgName;
                if (assignment.optional)
                {
                    Log.Information(message);
                    value = null;
                }
                else
                {
                    Log.Warning(message);
                    value = assignment.defaultValue;
                }
            }
            else
            {
                // Only the first of the input's values is used; a null Values gives null here.
                value = input.Values?.Value.FirstOrDefault();
                value ??= input.Optional ? null : assignment.defaultValue;
            }

            // When no input was supplied the optional flag is true, so a null value removes the
            // property rather than failing conversion.
            Assign(assignment.path, value, token, assignment.Type, input?.Optional ?? true, assignment.IsArray);
        }

        /// <summary>
        /// Constants never target arrays, and their optional flag comes from the caller.
        /// </summary>
        private static void ApplyAssignments(this ConstantAssignment constant, JsonObject token, bool optional)
        {
            Assign(constant.path, constant.value, token, constant.Type, optional, false);
        }

        /// <summary>
        /// Example: a path of three segments descends into the objects named by the first two and
        /// writes the third property of the innermost one. token is reassigned to each nested
        /// object, so the final write lands deep inside the caller's object.
        /// </summary>
        private static void Assign(string path, string value, JsonObject token, PropertyType type, bool optional, bool isArray)
        {
            string[] splits = path.Split(PropertyHelper.GetPropertyPathSeperator());
            for (var i = 0; i < splits.Length - 1; i++)
            {
                // A segment that is missing, JSON null or not an object stops the whole assignment
                // with a warning, and nothing is written.
                if (token[splits[i]] is JsonObject obj)
                {
                    token = obj;
                }
                else
                {
                    Log.Warning("Failed to find valid token:{Split} for assignment with path:{Path}", splits[i], path);
                    return;
                }
            }

            // Compound types and array assignments take whole JSON text; everything else is a
            // single scalar.
            if (CompoundDataType.IsCompoundDataType(type) || isArray)
            {
                AssignJsonNode(path, value, token.AsObject(), splits, optional, isArray);
            }
            else
            {
                AssignJValue(path, value, token.AsObject(), splits, type, optional);
            }
        }

        /// <summary>
        /// Writes a scalar into a property that must already exist in the template, even with a
        /// JSON null value; a missing key is never created. A value that fails conversion leaves
        /// the template value as it was.
        /// </summary>
        private static void AssignJValue(string path, string value, JsonObject token, string[] splits,
            PropertyType type, bool optional)
        {
            if (!token.TryGetPropertyValue(splits[splits.Length - 1], out var currentValue))
            {
                Log.Warning("Failed to find valid token:{Split} for assignment with path:{Path}", splits[splits.Length - 1], path);
                return;
            }

            // Only null triggers removal here; an empty string goes on to conversion.
            if (optional && value == null)
            {
                _ = token.Remove(splits[splits.Length - 1]);
            }
            else
            {
                if (TryGetTypedValue(value, type, out var o))
                {
                    token[splits[splits.Length - 1]] = JsonValue.Create(o);
                }
            }
        }

        /// <summary>
        /// Replaces a property with JSON parsed from value. For non-arrays the property must exist
        /// with a non-null value; an array property may be missing or null and is then created. An
        /// optional null or empty value removes the property instead.
        /// </summary>
        private static void AssignJsonNode(string path, string value,
            JsonObject token, string[] splits, bool optional, bool isArray)
        {
            try
            {
                // The indexer yields null both for a missing key and for a JSON null value.
                var currentToken = token[splits[splits.Length - 1]];
                if (!isArray && currentToken == null)
                {
                    Log.Warning("Failed to find valid token:{Split} for assignment with path:{Path}", splits[splits.Length - 1], path);
                    return;
                }

                if (optional && string.IsNullOrEmpty(value))
                {
                    _ = token.Remove(splits[splits.Length - 1]);
                }
                else
                {
                    if (isArray)
                    {
                        // The parsed node replaces the old one wholesale; nothing is merged.
                        token[splits[splits.Length - 1]] = JsonNode.Parse(value);
                    }
                    else
                    {
                        token[splits[splits.Length - 1]] = JsonNode.Parse(value);
                    }
                }
            }
            catch (JsonException e)
            {
                // Malformed JSON lands here, and the property keeps its previous value because the
                // write never happened.
                Log.Error(e, "The give string value: {Value} is not a valid Json object string!", value);
            }
        }

        /// <summary>
        /// Converts a string to a .NET value for the given PropertyType; the caller uses the result
        /// only when true is returned. On a failed parse typedValue still holds that type's
        /// default, for example 0 for Int32. Any type without a case leaves successful false and is
        /// rejected. The numeric parsers take no format provider, so they follow the current
        /// culture.
        /// </summary>
        private static bool TryGetTypedValue(string value, PropertyType type, out object typedValue)
        {
            typedValue = null;
            bool successful = false;
            switch (type)
            {
                case PropertyType.Byte:
                    successful = byte.TryParse(value, out byte b);
                    typedValue = b;
                    break;
                case PropertyType.Int16:
                    successful = short.TryParse(value, out short s);
                    typedValue = s;
                    break;
                case PropertyType.UInt16:
                    successful = ushort.TryParse(value, out ushort us);
                    typedValue = us;
                    break;
                case PropertyType.Int32:
                    successful = int.TryParse(value, out int i);
                    typedValue = i;
                    break;
                case PropertyType.UInt32:
                    successful = uint.TryParse(value, out uint ui);
                    typedValue = ui;
                    break;
                case PropertyType.Int64:
                    successful = long.TryParse(value, out long l);
                    typedValue = l;
                    break;
                case PropertyType.UInt64:
                    successful = ulong.TryParse(value, out ulong ul);
                    typedValue = ul;
                    break;
                case PropertyType.Single:
                    successful = float.TryParse(value, out float f);
                    typedValue = f;
                    break;
                case PropertyType.Double:
                // Decimal is parsed and stored as a double.
                case PropertyType.Decimal:
                    successful = double.TryParse(value, out double d);
                    typedValue = d;
                    break;
                case PropertyType.Boolean:
                    successful = bool.TryParse(value, out bool bo);
                    typedValue = bo;
                    break;
                // The original string is stored, not the parsed address; it must parse and also
                // pass IsIpv4Address.
                case PropertyType.IPv4Address:
                    successful = IPAddress.TryParse(value, out var address) && address.IsIpv4Address();
                    typedValue = value;
                    break;
                case PropertyType.IPv6Address:
                    successful = IPAddress.TryParse(value, out address) && address.IsIpv6Address();
                    typedValue = value;
                    break;
                // Only a bracket check is made, so "{x}" passes. The text is stored as a JSON
                // string value, not as parsed JSON. Null fails.
                case PropertyType.Json:
                    if (value == null)
                    {
                        typedValue = value;
                    }
                    else
                    {
                        successful = (value.StartsWith("{") && value.EndsWith("}")) || (value.StartsWith("[") && value.EndsWith("]"));
                        typedValue = value;
                    }
                    break;
                case PropertyType.TimeSpan:
                    successful = TimeSpan.TryParse(value, out TimeSpan ts);
                    typedValue = ts;
                    break;
                // Both types are parsed as DateTimeOffset with the en-US culture, so numeric dates
                // read month first whatever the machine's culture.
                case PropertyType.DateTime:
                case PropertyType.DateTimeOffset:
                    var ci = CultureInfo.CreateSpecificCulture("en-US");
                    var styles = DateTimeStyles.None;
                    successful = DateTimeOffset.TryParse(value, ci, styles, out var dtOff);
                    typedValue = dtOff;
                    break;
                case PropertyType.Guid:
                    successful = Guid.TryParse(value, out Guid g);
                    typedValue = g;
                    break;
                case PropertyType.Uri:
                    // Only absolute URIs pass; a relative path fails.
                    successful = Uri.TryCreate(value, UriKind.Absolute, out var uri);
                    typedValue = uri;
                    break;
                // Invalid Base64 and null both throw and are caught here, so a Bytes failure is
                // logged twice: here and below.
                case PropertyType.Bytes:
                    try
                    {
                        typedValue = Convert.FromBase64String(value);
                        successful = true;
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "Error while converting from base64 string to bytes");
                        successful = false;
                    }
                    break;
            }

            if (!successful)
            {
                Log.Error("Cannot convert {Value} to type {S}", value, type.ToString());
            }

            return successful;
        }
    }
}
