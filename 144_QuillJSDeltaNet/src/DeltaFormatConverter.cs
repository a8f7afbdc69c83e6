/*
 * Picks the concrete Operation subclass for each JSON object in a delta's op list while Json.NET
 * deserializes it. The choice depends on which key the object has. An "insert" whose value is an
 * object is an embed, checked for "image" and then "video". Any other "insert" value is text.
 * Retain and delete ops raise NotSupportedException, and the converter is read-only.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace QuillJS.Delta.Net
{
    public class DeltaFormatConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(Operation).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject jObject = JObject.Load(reader);

            if (jObject.TryGetValue("insert", out var propertyValue))
            {
                // The embed kind comes from the keys inside the insert object, so
                // {"insert":{"image":"x.png"}} becomes InsertImageOperation.
                if (jObject.GetValue("insert", StringComparison.Ordinal) is JObject embedOp)
                {
                    if (embedOp.TryGetValue("image", out propertyValue))
                    {
                        return jObject.ToObject<InsertImageOperation>();
                    }
                    else if (embedOp.TryGetValue("video", out propertyValue))
                    {
                        return jObject.ToObject<InsertVideoOperation>();
                    }
                    else
                    {
                        // Unknown embeds, and objects with no recognized key, become the base
                        // Operation, which renders as empty HTML.
                        return jObject.ToObject<Operation>();
                    }
                }
                else
                {
                    return jObject.ToObject<InsertOperation>();
                }
            }
            else if (jObject.TryGetValue("retain", out propertyValue))
            {
                throw new NotSupportedException("'retain' operation is not supported.  Did you forget to execute .compose()?");
            }
            else if (jObject.TryGetValue("delete", out propertyValue))
            {
                throw new NotSupportedException("'delete' operation is not supported.  Did you forget to execute .compose()?");
            }
            else
            {
                return jObject.ToObject<Operation>();
            }
        }

        /// <summary>
        /// Json.NET skips this converter when writing, so serialization does not reach WriteJson.
        /// </summary>
        public override bool CanWrite
        {
            get { return false; }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
