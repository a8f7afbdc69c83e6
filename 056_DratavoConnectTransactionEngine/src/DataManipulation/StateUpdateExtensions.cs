/*
 * Copies values from a parsed JSON message into a State, steered by a MessageCollection tree and a
 * profile keyed by property path. The MessageCollection overload walks the datapoints at the
 * current JSON level and recurses into nested objects, sharing one value store and one tag set
 * across the whole walk. Each datapoint is checked against its declared data type. It is then
 * either written straight into state.Properties through TypedPropertyCollection or, for compound
 * types, built up in the value store and serialized onto its property once the walk ends. Arrays
 * are normalized in the JSON itself, and arrays of structs with a certificate-type mapping also
 * yield synthetic certificate expiry properties.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Nodes;
using Serilog;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.Common.Definitions.FileStoreModels;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;
using Dratavo.Connect.ProtocolDefinitions.Models.State;
using Dratavo.Connect.ProtocolDefinitions.Parser;
using Dratavo.Connect.SemanticEngine.Models.Data;
using BlushingPenguin.JsonPath;
using State = Dratavo.Connect.ProtocolDefinitions.Models.State;

namespace Dratavo.Connect.TransactionEngine.DataManipulation
{
    internal static class StateUpdateExtensions
    {
        private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Paths missing from the profile are ignored without logging; a known path replaces
        /// whatever property was stored there.
        /// </summary>
        public static void UpdateState(this State.State state, Dictionary<string, ProfileProperty> profile, string path, string value)
        {
            if (profile.TryGetValue(path, out ProfileProperty profileProperty))
            {
                // Create a new state property
                StateProperty input = TypedPropertyCollection.CreateStateProperty(path, profileProperty, value);

                // Update the state
                state.Properties[path] = input;
            }
        }

        internal static void UpdateState(this MessageCollection input, Dictionary<string, ProfileProperty> profile, State.State state, JsonNode token)
        {
            // Shared by every level of the recursion and keyed by property path, so compound
            // values for one path collect across nested objects before being written once.
            Dictionary<string, CompoundType> valueStore = new ();
            // A set, so a tag produced by several datapoints appears once in the final list, as
            // judged by SemanticTag equality.
            HashSet<SemanticTag> semanticTagStore = new ();

            // Process data points
            input.Datapoints.Values.ToList().ForEach(x => UpdateState(x, profile, state, token, valueStore, semanticTagStore));

            // Recurse for nested data structures
            input.Objects.Values.ToList().ForEach(x => UpdateStateObject(x, profile, state, token, valueStore, semanticTagStore));

            foreach (string key in valueStore.Keys)
            {
                // Skipped entries keep the null-valued placeholder property created for them
                // during the walk.
                if (valueStore[key] is FileType || valueStore[key] is FileStoreType)
                {
                    Log.Error("Data Collection of property {StatePropertyId} since FileType and FileStoreType is not supported.", key);
                    continue;
                }

                // The indexer cannot miss here, because UpdateStateCompoundType creates the
                // placeholder property for a path before it stores anything under that path in the
                // value store.
                state.Properties[key].Value = valueStore[key].ToJson();
            }

            // The tag list is replaced rather than merged, so a message that yields no tags leaves
            // the state with an empty list.
            state.SemanticTags = semanticTagStore.ToList();
        }

        // Allow for nesting of messages
        private static void UpdateStateObject(this MessageCollection input, Dictionary<string, ProfileProperty> profile, State.State state, JsonNode token, Dictionary<string, CompoundType> valueStore, HashSet<SemanticTag> semanticTagStore)
        {
            // A nested object is skipped when it has no id or when the current JSON level has no
            // value under that id, for example a JSON null.
            if (input?.id == null || token?[input.id] == null)
            {
                Log.Debug("Data collection: invalid token id: {InputId}", input?.id);
                return;
            }

            // Invalid Json Type
            if (token[input.id] is not JsonObject jsonObject)
            {
                // Only JSON objects can hold nested datapoints, so an array or a plain value under
                // the id ends this branch.
                Log.Debug("Data collection: invalid type at token id: {InputId}", input.id);
                return;
            }

            // Process data points
            input.Datapoints.Values.ToList().ForEach(x => UpdateState(x, profile, state, jsonObject, valueStore, semanticTagStore));

            // Recurse for nested data structures
            input.Objects.Values.ToList().ForEach(x => UpdateStateObject(x, profile, state, jsonObject, valueStore, semanticTagStore));
        }

        [SuppressMessage("Maintainability", "AV1115:Methods should not contain too many statements", Justification = "Not worth breaking this method up")]
        [SuppressMessage("Naming", "AV1754:Identifiers should not contain type information", Justification = "Typed refers to the type of the object, not the C# type")]
        private static void UpdateState(this DataPointReference dataPointReference, Dictionary<string, ProfileProperty> profile, State.State state, JsonNode token, Dictionary<string, CompoundType> valueStore, HashSet<SemanticTag> semanticTagStore)
        {
            // A datapoint that is not in the profile is dropped before its JSON is inspected, so
            // it never normalizes arrays or adds tags.
            if (!profile.TryGetValue(dataPointReference.path, out ProfileProperty profileProperty))
            {
                Log.Debug("Cannot find property with id: {Path}.", dataPointReference.path);
                return;
            }

            // Check that data matches profile
            if (!VerifyData(dataPointReference, token))
            {
                // A shape mismatch drops the datapoint at Debug level and leaves any earlier value
                // for the path unchanged.
                Log.Debug("Data does not match profile: {Path}.", dataPointReference.path);
                return;
            }

            // Compound type is assumed to be a multi-attribute type
            // So we need to handle that process separately
            if (dataPointReference.DataType is ICompoundDataType)
            {
                // Compound values are not written to the state here; they wait in the value store
                // until the whole message has been walked.
                UpdateStateCompoundType(dataPointReference, profileProperty, state, token, valueStore);
            }
            else
            {
                if (dataPointReference.DataType is IArrayDataType)
                {
                    // Normalization rewrites the shared JSON before the value is read below, so a
                    // datapoint sent as {"ids": 5} is stored as the text of [5].
                    ProcessArray(dataPointReference, state, token);
                }

                // Create a new state property.
                // At this stage of the code flow, there should not be nulls present in token (ex: formatted command responses). ToString will not be null.
                string value = token[dataPointReference.id].ToString();
                // The conversion follows the profile type, so datetime and Unix timestamp values
                // may be rewritten into round-trip UTC text before they are stored.
                StateProperty stateProperty = TypedPropertyCollection.CreateStateProperty(dataPointReference.path, profileProperty, value);

                // Update the state
                state.Properties[dataPointReference.path] = stateProperty;
            }

            // Process semantic tags, if defined
            if (dataPointReference.Reference.SemanticTagsTable != null)
            {
                // For compound types this reads the placeholder value, because the merged compound
                // value is written only later. A missing or null placeholder adds no tag.
                string value = state.Properties.TryGetValue(dataPointReference.path, out StateProperty storedProperty) ? storedProperty.Value : null;

                // Tags are looked up by the stored, already converted value, so the table keys
                // must match that text and not the raw JSON.
                if (value != null && dataPointReference.Reference.SemanticTagsTable.Tags.TryGetValue(value, out SemanticTag semanticTag))
                {
                    semanticTagStore.Add(semanticTag);
                }
            }
        }

        /// <summary>
        /// Compound and array types only need the key to be present. Simple types need a JSON array
        /// or a JSON value, depending on IsArray. Struct and dictionary types need a JSON object.
        /// Any other data type fails, so its datapoint is skipped. The arms are tested in order, so
        /// a type that implements several of these interfaces is judged by the first one that
        /// matches.
        /// </summary>
        private static bool VerifyData(DataPointReference dataPointReference, JsonNode token) => dataPointReference.DataType switch
        {
            ICompoundDataType => token[dataPointReference.id] != null,
            ISimpleDataType simpleDataType => simpleDataType.IsArray ?
                token[dataPointReference.id] is JsonArray :
                token[dataPointReference.id] is JsonValue,
            IStructDataType => token[dataPointReference.id] is JsonObject,
            IArrayDataType => token[dataPointReference.id] != null,
            IDictionaryDataType => token[dataPointReference.id] is JsonObject,
            _ => false
        };

        /// <summary>
        /// Always returns true; only arrays whose element type is a struct go on to the certificate
        /// handling.
        /// </summary>
        private static bool ProcessArray(DataPointReference dataPointReference, State.State state, JsonNode token)
        {
            NormalizeArray(dataPointReference, token);

            // Other types get converted to strings - only complex types with a struct type as object type need further processing
            if (dataPointReference.DataType is IArrayDataType array && array.DataType is IStructDataType)
            {
                ProcessArrayOfStructs(dataPointReference, state, token);
            }

            return true;
        }

        /// <summary>
        /// Wraps a lone value so later steps always see a JsonArray. Remove is called first because
        /// a System.Text.Json node that still has a parent cannot be added to a new array. On an
        /// exception the JSON is left as it was and false is returned.
        /// </summary>
        private static bool NormalizeArray(DataPointReference dataPointReference, JsonNode token)
        {
            // convert array to json node in case of single item
            try
            {
                var node = token[dataPointReference.id];
                if (node is not JsonArray jsonArray)
                {
                    node.Remove();
                    token[dataPointReference.id] = new JsonArray(node);
                }
                return true;
            }
            catch (Exception e)
            {
                Log.Error(e, "Error normalizing array for datapoint {Id}", dataPointReference.id);
                return false;
            }
        }

        private static bool ProcessArrayOfStructs(DataPointReference dataPointReference, State.State state, JsonNode token)
        {
            FilterUnusedFields(dataPointReference, token);
            // Certificate processing runs only when at least one property mapping is of the
            // CertificateType kind.
            if (dataPointReference.PropertyMapping != null &&
                dataPointReference.PropertyMapping.Any(m => m.mappingType == MappingType.CertificateType))
            {
                AssignCertificatesToSyntheticProperties(dataPointReference, token, state);
            }


            return true;
        }
        /// <summary>
        /// Needs the token to be a JSON array, a CertificateType mapping (the first one is used)
        /// and at least one CertificateProperty mapping. Each array element whose type is
        /// recognized writes one synthetic property, and the result is true if any element did.
        /// </summary>
        private static bool AssignCertificatesToSyntheticProperties(DataPointReference dataPointReference, JsonNode token, State.State state)
        {
            if (token[dataPointReference.id] is not JsonArray typedToken)
            {
                Log.Error("Certificate List Json Token is not an Array");
                return false;
            }

            PropertyMapping? certificateTypePropertyMapping = dataPointReference.PropertyMapping?.FirstOrDefault(x => x.mappingType == MappingType.CertificateType);
            if (certificateTypePropertyMapping == null)
            {
                Log.Error("Certificate Type Mapping was not found in DTD");
                return false;
            }

            // Each CertificateProperty may appear only once, since ToDictionary throws on a
            // duplicate key.
            Dictionary<CertificateProperty, string> certificateProperties = dataPointReference.PropertyMapping?
                .Where(x => x.mappingType == MappingType.CertificateProperty)
                .ToDictionary(x => x.certificateProperty, x => x.id) ?? [];
            if (certificateProperties.Count == 0)
            {
                Log.Error("Certificate property mapping was not found in DTD");
                return false;
            }

            bool hasSyntheticPropertyBeenUpdated = false;
            foreach (JsonNode? node in typedToken)
            {
                if (node != null && TryGetCertificateType(node, certificateTypePropertyMapping, out CertificateType? certType))
                {
                    // The |= keeps true once any element succeeds. Two elements of the same type
                    // write the same synthetic id, so the later element's expiry replaces the
                    // earlier one.
                    hasSyntheticPropertyBeenUpdated |= AssignCertificateToSyntheticProperties(certType.Value, certificateProperties, node, state);
                }
            }

            return hasSyntheticPropertyBeenUpdated;
        }

        private static bool AssignCertificateToSyntheticProperties(CertificateType certificateType, Dictionary<CertificateProperty, string> certificateProperties, JsonNode certificateJson, State.State state)
        {
            // An element without a usable ValidTo writes nothing and does not affect the other
            // elements.
            if (!TryGetValidToUtc(certificateProperties, certificateJson, out var validToUtc))
            {
                return false;
            }

            // Each certificate type maps to one fixed property id; a type not listed throws, and
            // none of these methods catches that exception.
            var syntheticPropertyId = certificateType switch
            {
                CertificateType.WiFi => "synthetic#cert_valid_to_wifi",
                CertificateType.EthernetPort => "synthetic#cert_valid_to_ethernet",
                CertificateType.FileStore => "synthetic#cert_valid_to_filestore",
                CertificateType.Mqtt => "synthetic#cert_valid_to_mqtt",
                CertificateType.Generic => "synthetic#cert_valid_to_generic",
                CertificateType.DeviceRegistry => "synthetic#cert_valid_to_deviceregistry",
                CertificateType.HttpServer => "synthetic#cert_valid_to_httpserver",
                _ => throw new ArgumentOutOfRangeException(nameof(certificateType), certificateType, null)
            };

            // Built directly rather than through TypedPropertyCollection, so the synthetic id
            // needs no profile entry; "O" gives the round-trip format, ending in Z because the
            // value is UTC.
            StateProperty statePropertyWithCertificateValidUntil = new StateProperty
            {
                Id = syntheticPropertyId,
                Value = validToUtc.Value.ToString("O")
            };

            state.Properties[syntheticPropertyId] = statePropertyWithCertificateValidUntil;

            return true;
        }

        internal static bool TryGetValidToUtc(Dictionary<CertificateProperty, string> dictionary, JsonNode jsonNode, [NotNullWhen(true)] out DateTime? validToUtc)
        {
            validToUtc = default;

            if (!dictionary.TryGetValue(CertificateProperty.ValidTo, out var jsonPath))
            {
                Log.Error("Certificate property 'ValidTo' mapping  was not found in DTD");
                return false;
            }

            // The ValidTo path from the mapping is resolved against the single certificate
            // element, not the whole message.
            JsonNode? validToNode = jsonNode.SelectToken(jsonPath, false);

            if (validToNode == null)
            {
                Log.Error("Could not find '{ValidToPropertyId}' property in the certificate json object.", jsonPath);
                return false;
            }

            // DateTimeOffset.TryParse uses the current culture and assumes the local offset for
            // text that has none; with an explicit offset, 12:00+02:00 becomes 10:00 UTC below.
            if (!DateTimeOffset.TryParse(validToNode.ToString(), out var result))
            {
                Log.Error("Could not parse '{ValidToPropertyId}' as DateTime.", jsonPath);
                return false;
            }

            validToUtc = result.UtcDateTime;

            return true;
        }

        /// <summary>
        /// Reads the value at the mapping's own path inside the certificate element and looks it up
        /// in the mapping's dictionary. An empty value, or one not in the dictionary, returns false
        /// and the element is skipped.
        /// </summary>
        private static bool TryGetCertificateType(JsonNode certJsonNode, PropertyMapping certTypePropertyMapping, [NotNullWhen(true)] out CertificateType? certificateType)
        {
            var jsonPath = certTypePropertyMapping.id;
            var certificateTypeEnumMappingDict = certTypePropertyMapping.CertificateTypeEnumMappingDict;

            // Get Property Value by JsonPath
            JsonNode? certificateTypeNode = certJsonNode.SelectToken(jsonPath, false);
            string? certificateTypeStringValue = certificateTypeNode?.ToString();

            certificateType = default;

            if (string.IsNullOrEmpty(certificateTypeStringValue))
            {
                Log.Error("Certificate type property was not found in the certificate jsonNode.");
                return false;
            }

            if (!certificateTypeEnumMappingDict.TryGetValue(certificateTypeStringValue, out var result))
            {
                Log.Error("Certificate type property value was not recognized as a known certificate type.");
                return false;
            }

            certificateType = result;

            return true;
        }
        private static bool FilterUnusedFields(DataPointReference dataPointReference, JsonNode token)
        {
            return true;
        }

        /// <summary>
        /// Builds or extends the compound value for a path in the value store; nothing reaches the
        /// state until the MessageCollection overload serializes the store.
        /// </summary>
        private static void UpdateStateCompoundType(DataPointReference dataPointReference, ProfileProperty profileProperty, State.State state, JsonNode token, Dictionary<string, CompoundType> valueStore)
        {
            ICompoundDataType compoundType = (ICompoundDataType)dataPointReference.DataType;

            // Without mappings there is nothing to extract, so no placeholder is created and the
            // path is left out of the value store.
            if (dataPointReference.PropertyMapping == null || dataPointReference.PropertyMapping.Count == 0)
            {
                Log.Error("Compound Data Type {PropertyType} doesn't have property mappings.", compoundType.PropertyType);
                return;
            }

            // At least one nested property must be updated, mark this complex property as dirty
            if (!state.Properties.TryGetValue(dataPointReference.path, out _))
            {
                // The placeholder is created before extraction, so it stays in the state with a
                // null value even if extraction fails below.
                state.Properties[dataPointReference.path] = TypedPropertyCollection.CreateStateProperty(dataPointReference.path, profileProperty, null);
            }

            try
            {
                CompoundType value;
                if (compoundType.IsArray)
                {
                    // Get previous value for the CompoundType if it exists
                    if (!valueStore.TryGetValue(dataPointReference.path, out value))
                    {
                        // Array elements are appended to any array already stored for the path, so
                        // a path met twice in one message collects the elements of both.
                        value = new CompoundTypeArray();
                    }

                    // For each child, extract data into new CompoundType for each child
                    JsonArray tokenArray = (JsonArray)token[dataPointReference.id];

                    // VerifyData only checked that the key exists, so a non-array value fails the
                    // cast above and ends in the catch with nothing stored.
                    foreach (JsonNode child in tokenArray.GetChildren())
                    {
                        // Get the template for new CompoundType
                        CompoundType cType = CompoundDataType.GetCompoundTypeTemplate(compoundType.PropertyType);

                        // Add CompoundType to array
                        ((CompoundTypeArray)value).Add(ExtractCompoundType(cType, dataPointReference, profileProperty, child));
                    }
                }
                else
                {
                    // Get saved CompoundType - or new one if it doesn't exist
                    if (!valueStore.TryGetValue(dataPointReference.path, out value))
                    {
                        // Non-array compounds reuse the stored instance, so later mappings
                        // overwrite fields set earlier in the same message.
                        value = CompoundDataType.GetCompoundTypeTemplate(compoundType.PropertyType);
                    }

                    // Extract data into this CompoundType
                    // (will replace any existing values)
                    value = ExtractCompoundType(value, dataPointReference, profileProperty, token[dataPointReference.id]);
                    if (value == null)
                    {
                        // A missing property mapping returns before the store is updated. For a
                        // reused instance, fields assigned before the failing mapping stay on the
                        // stored object.
                        return;
                    }
                }

                // Update the datavault with final value
                valueStore[dataPointReference.path] = value;
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing JSON field, is logged. The value store keeps its
                // entry for this path, apart from in-place changes to a reused instance.
                Log.Error(ex, "Error processing and extracting the CompoundType {PropertyType}", compoundType.PropertyType);
            }
        }

        /// <summary>
        /// Fills one compound instance from one JSON node. Each mapping names a field of the
        /// compound and, optionally, the JSON property to read. The text goes through
        /// CreateStateProperty with the parent datapoint's profile entry, so the compound's profile
        /// type, not the field's, decides date conversion. A field the template does not know makes
        /// the method return null.
        /// </summary>
        private static CompoundType ExtractCompoundType(CompoundType compoundType, DataPointReference dataPointReference, ProfileProperty profileProperty, JsonNode token)
        {
            ICompoundDataType dataType = (ICompoundDataType)dataPointReference.DataType;
            foreach (PropertyMapping propertyMapping in dataPointReference.PropertyMapping)
            {
                // Process each property sub-datapoint
                bool hasMapping = compoundType.GetPropertyType(propertyMapping.id, out PropertyType propertyType);

                if (!hasMapping)
                {
                    Log.Error("Compound Data Type {PropertyType} doesn't have the property {PropertyMapId}", dataType.PropertyType, propertyMapping.id);
                    return null;
                }

                string jsonValue;
                if (string.IsNullOrEmpty(propertyMapping.property))
                {
                    // If there is no property, then it's a simple type,
                    // so no need to do a lookup
                    jsonValue = token.ToString();
                }
                else
                {
                    // Map CompoundType to Json text
                    jsonValue = token[propertyMapping.property].ToString();
                }

                // Create a StateProperty with a corrected value
                StateProperty stateProperty = TypedPropertyCollection.CreateStateProperty(dataPointReference.path, profileProperty, jsonValue);

                // Update the state collection
                compoundType[propertyMapping.id] = stateProperty.Value;
            }

            return compoundType;
        }
    }
}
