/*
 * Turns a JSON object into an instance of T by buffering it in a JObject, letting a subclass pick
 * the concrete object, and then having the serializer fill it.
 */
namespace Dratavo.Connect.ManagementServer.WebEntities
{
    using System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using NJsonSchema.NewtonsoftJson.Converters;

    public abstract class JsonCreationConverter<T> : JsonInheritanceConverter
    {
        protected abstract T Create(Type objectType, JObject jObject);
        public JsonCreationConverter(string discriminator) : base(discriminator)
        {
        }

        public override bool CanConvert(Type objectType)
        {
            // Matches T and every type assignable to it.
            return typeof(T).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");
            if (serializer == null)
                throw new ArgumentNullException("serializer");
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }
            JObject jObject = JObject.Load(reader);
            T target = Create(objectType, jObject);
            // The original reader has already been consumed, so the buffered object is read again.
            serializer.Populate(jObject.CreateReader(), target);

            return target;
        }
    }
}
