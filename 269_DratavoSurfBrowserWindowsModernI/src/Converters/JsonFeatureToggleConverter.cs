/*
 * Turns a JSON value into a FeatureToggle whose List holds feature names. An array gives its
 * elements as strings and an object gives its property names. Null, a string or any other value
 * gives an empty list. The toggle passed in is reused and its list is cleared first, so names from
 * an earlier read never survive. Writing emits only the list, as a JSON array.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Converters
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Dratavo.SurfBrowser.WindowsModern.Model.Configuration;
    internal class JsonFeatureToggleConverter : JsonConverter<FeatureToggle>
    {
        public override FeatureToggle ReadJson(JsonReader reader, Type objectType, FeatureToggle existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var feature = existingValue ?? new FeatureToggle();

            if (feature.List.Count > 0)
                feature.List.Clear();

            // If it's explicitly null, return the empty feature
            if (reader.TokenType == JsonToken.Null)
                return feature;

            // If it's a string, return the empty feature
            if (reader.TokenType == JsonToken.String)
                return feature;

            // An array lists the names directly.
            if (reader.TokenType == JsonToken.StartArray)
            {
                // Each element becomes its ToString text, so [1,"x"] yields ["1","x"].
                feature.List = JArray.Load(reader).Select(token => token.ToString()).ToList<string>();
                return feature;
            }

            // Any other non-object value gives the empty feature
            if (reader.TokenType != JsonToken.StartObject)
                return feature;

            // Only property names count, so {"a":true,"b":false} gives ["a","b"] whatever the
            // values are.
            var allProps = JObject.Load(reader).Properties().Select(prop => prop.Name).ToList<string>();

            feature.List = allProps;
            return feature;
        }

        public override void WriteJson(JsonWriter writer, FeatureToggle value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value.List);
        }
    }


}
