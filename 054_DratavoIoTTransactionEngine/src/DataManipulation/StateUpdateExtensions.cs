/*
 * Copies values from a parsed JSON message into a device State. A MessageCollection maps JSON
 * member ids to profile property paths and guides the copy. The public MessageCollection overload
 * walks the collection's datapoints and nested objects. Each nested object descends one JSON level
 * and recurses, so every datapoint is read relative to its enclosing object. Scalar datapoints are
 * converted through TypedPropertyCollection and written straight into state.Properties. Compound
 * values are built in a shared valueStore keyed by path and serialized into the state only after
 * the whole walk, and semantic tags matched along the way replace state.SemanticTags at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using Serilog;
using Dratavo.IoT.Common.Definitions;
using Dratavo.IoT.Common.Definitions.DataTypes;
using Dratavo.IoT.Common.Definitions.FileStoreModels;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.ProtocolDefinitions.Models;
using Dratavo.IoT.ProtocolDefinitions.Models.Profile;
using Dratavo.IoT.ProtocolDefinitions.Models.State;
using Dratavo.IoT.ProtocolDefinitions.Parser;
using Dratavo.IoT.SemanticEngine.Models.Data;

namespace Dratavo.IoT.TransactionEngine.DataManipulation
{
    internal static class StateUpdateExtensions
    {
        private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod().DeclaringType);

        //Update state for single profile property
        public static void UpdateState(State state, Dictionary<string, ProfileProperty> profile, string path, string value)
        {
            // Get the ProfileProperty for the given path
            if (profile.TryGetValue(path, out var pp))
            {
                // A path absent from the profile leaves the state untouched. A present path
                // replaces any existing property at that path, with the value converted by
                // CreateStateProperty; for example, Unix seconds become an ISO string.
                var sp = TypedPropertyCollection.CreateStateProperty(path, pp, value);
                // Add the updated state property to the state
                state.Properties[path] = sp;
            }
        }
 
        internal static void UpdateState(this MessageCollection input, Dictionary<string, ProfileProperty> profile, State state, JsonNode token)
        {
            // Holds compound values per state path across all datapoints and nested objects.
            // Several references to the same path therefore feed one value, with array elements
            // accumulating, before the single serialization below.
            Dictionary<string, CompoundType> valueStore = new Dictionary<string, CompoundType>();
            // A set, so a tag matched by several datapoints is listed once.
            HashSet<SemanticTag> semanticTags = new HashSet<SemanticTag>();

            // Top-level datapoints read their members directly from token.
            input.Datapoints.Values.ToList().ForEach(x => state.UpdateState(profile, x, token, valueStore, semanticTags));
            // Each nested object narrows token to token[object id] in the private overload before
            // its own children are read.
            input.Objects.Values.ToList().ForEach(x => state.UpdateState(profile, x, token, valueStore, semanticTags));
            foreach(var jsonValueKey in valueStore.Keys)
            {
                // Properties of these types keep whatever value the state already held for that
                // path.
                if(valueStore[jsonValueKey] is FileType || valueStore[jsonValueKey] is FileStoreType)
                {
                    Log.Error("Data Collection of property {StatePropertyId} since FileType and FileStoreType is not supported.", jsonValueKey);
                    continue;
                }
                // Each key here got a state property in UpdateStateCompoundType before it was
                // stored in valueStore, so this indexer finds an entry.
                state.Properties[jsonValueKey].Value = valueStore[jsonValueKey].ToJson();
            }
            // Replaces the whole tag list, so a message with no matches leaves it empty.
            state.SemanticTags = semanticTags.ToList();
        }

        private static void UpdateState(this State state, Dictionary<string, ProfileProperty> profile, MessageCollection input, JsonNode token, Dictionary<string, CompoundType> valueStore, HashSet<SemanticTag> semanticTags) //NOSONAR
        {
            // A null collection, a null id or a missing member skips this object and everything
            // nested under it.
            if (input?.id == null || token?[input.id] == null)
            {
                Log.Debug("Data collection: invalid token id: {InputId}", input?.id);
                return;
            }

            // The as-cast yields null when the member is an array or a plain value, which is
            // rejected below.
            var objToken = token[input.id] as JsonObject;
            if(objToken == null)
            {
                Log.Debug("Data collection: invalid type at token id: {InputId}", input.id);
                return;
            }

            // Children are resolved against objToken, so nesting in the collection mirrors nesting
            // in the JSON.
            input.Datapoints.Values.ToList().ForEach(x => state.UpdateState(profile, x, objToken, valueStore, semanticTags));
            input.Objects.Values.ToList().ForEach(x => state.UpdateState(profile, x, objToken, valueStore, semanticTags));
        }

        private static void UpdateState(this State state, Dictionary<string, ProfileProperty> profile, DataPointReference dataPointReference, JsonNode token, Dictionary<string, CompoundType> valueStore, HashSet<SemanticTag> semanticTags) //NOSONAR
        {
            // The path links the datapoint to its profile definition; unknown paths are skipped
            // without touching the state.
            if (!profile.TryGetValue(dataPointReference.path, out var profileProperty))
            {
                Log.Debug("Cannot find property with id: {Path}.", dataPointReference.path);
                return;
            }

            if(!dataPointReference.VerifyData(token))
            {
                Log.Debug("Data does not match profile: {Path}.", dataPointReference.path);
                return;
            }
            if(dataPointReference.DataType is ICompoundDataType)
            {
                state.UpdateStateCompoundType(dataPointReference, profileProperty, token, valueStore);
            }
            else
            {
                // VerifyData has already required a JsonValue or a JsonArray here, so the member
                // is non-null; an array is stored as its JSON text.
                var value = token[dataPointReference.id].ToString();
                var sp = TypedPropertyCollection.CreateStateProperty(dataPointReference.path, profileProperty, value);
                state.Properties[dataPointReference.path] = sp;
            }

            if (dataPointReference.Reference.SemanticTagsTable != null)
            {
                // The lookup uses the value as stored after conversion, so tag tables must key the
                // converted form. For compound types this is the value already in state, because
                // compound JSON is written only at the end of the public UpdateState.
                var cleanedValue = state.Properties.TryGetValue(dataPointReference.path, out var storedProperty) ? storedProperty.Value : null;
                if (cleanedValue != null && dataPointReference.Reference.SemanticTagsTable.Tags.TryGetValue(cleanedValue, out SemanticTag semanticTag))
                {
                    semanticTags.Add(semanticTag);
                }
            }
        }

        private static bool VerifyData(this DataPointReference dataPointReference, JsonNode token)
        {
            // Checks only the JSON shape. For example, a simple type with IsArray needs a
            // JsonArray, a struct needs a JsonObject, and any unlisted data type fails. For
            // compound types only the member's presence is checked.
            return dataPointReference.DataType switch
            {
                ICompoundDataType => token[dataPointReference.id] != null,
                ISimpleDataType dt => dt.IsArray ? token[dataPointReference.id] is JsonArray : token[dataPointReference.id] is JsonValue,
                IStructDataType => token[dataPointReference.id] is JsonObject,
                IArrayDataType => token[dataPointReference.id] is JsonArray,
                IDictionaryDataType => token[dataPointReference.id] is JsonObject,
                _ => false,
            };
        }

        private static void UpdateStateCompoundType(this State state, DataPointReference dataPointReference, ProfileProperty profileProperty, JsonNode token, Dictionary<string, CompoundType> valueStore)
        {

            var cmp = (ICompoundDataType)dataPointReference.DataType;
            // Without mappings no field can be filled, so the datapoint is skipped and nothing is
            // stored.
            if(dataPointReference.PropertyMapping == null || dataPointReference.PropertyMapping.Count == 0)
            {
                Log.Error("Compound Data Type {PropertyType} doesn't have property mappings.", cmp.PropertyType);
                return;
            }

            if (!state.Properties.TryGetValue(dataPointReference.path, out var _))
            {
                // Creates a placeholder property with a null value so the final write in the
                // public UpdateState has an entry to set.
                state.Properties[dataPointReference.path] = TypedPropertyCollection.CreateStateProperty(dataPointReference.path, profileProperty, null);
            }

            try
            {
                if (cmp.IsArray)
                {
                    // Reuses an array already stored for this path, so repeated references append
                    // rather than replace.
                    if (!valueStore.TryGetValue(dataPointReference.path, out var cmpTypeValue))
                    {
                        cmpTypeValue = new CompoundTypeArray();
                    }
                    // Only the member's presence was verified, so a non-array member fails this
                    // cast. The catch below logs it and leaves valueStore unchanged for this path.
                    foreach (JsonNode node in ((JsonNode)(JsonArray)token[dataPointReference.id]).GetChildren())
                    {
                        // Each element gets a fresh template, so elements share no field values.
                        var x = CompoundDataType.GetCompoundTypeTemplate(cmp.PropertyType);
                        ((CompoundTypeArray)cmpTypeValue).Add(ExtractCompoundType(x, dataPointReference, profileProperty, node));
                    }
                    valueStore[dataPointReference.path] = cmpTypeValue;
                }
                else
                {
                    // An earlier value for the same path is reused, and its mapped fields are
                    // overwritten in place.
                    if (!valueStore.TryGetValue(dataPointReference.path, out var cmpTypeValue))
                    {
                        cmpTypeValue = CompoundDataType.GetCompoundTypeTemplate(cmp.PropertyType);
                    }
                    cmpTypeValue = ExtractCompoundType(cmpTypeValue, dataPointReference, profileProperty, token[dataPointReference.id]);
                    // Null means a mapping named a field the compound type lacks; nothing is
                    // stored then.
                    if (cmpTypeValue != null)
                    {
                        valueStore[dataPointReference.path] = cmpTypeValue;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error processing and extracting the CompoundType {PropertyType}", cmp.PropertyType);
            }
        }
        
        /// <summary>
        /// Fills compoundType in place from token using the mappings and returns it. Returns null
        /// at the first mapping whose id the type does not define.
        /// </summary>
        private static CompoundType ExtractCompoundType(CompoundType compoundType, DataPointReference dataPointReference, ProfileProperty profileProperty, JsonNode token)
        {
            var cmp = (ICompoundDataType)dataPointReference.DataType;
            foreach (var m in dataPointReference.PropertyMapping)
            {
                if (!compoundType.GetPropertyType(m.id, out var propType))
                {
                    Log.Error("Compound Data Type {PropertyType} doesn't have the property {PropertyMapId}", cmp.PropertyType, m.id);
                    return null;
                }

                string jValue;
                if (string.IsNullOrEmpty(m.property))
                {
                    // An empty property name maps the whole token to the field, such as each
                    // element of an array of scalars.
                    jValue = token.ToString();
                }
                else
                {
                    // When the member is missing, token[m.property] is null and ToString throws;
                    // the catch in UpdateStateCompoundType logs it.
                    jValue = token[m.property].ToString();
                }

                // Each field goes through the conversion of the outer profile property. For
                // example, under a UnixTimeStampInSeconds property every mapped field is converted
                // as a timestamp.
                var sp = TypedPropertyCollection.CreateStateProperty(dataPointReference.path, profileProperty, jValue);
                compoundType[m.id] = sp.Value;
            }

            return compoundType;
        }
    }
}
