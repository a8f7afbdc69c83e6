/*
 * Writes a ResponseMessage as compact JSON: a header object with mid, did, optional dpid and trid,
 * and a nested body holding the outcome, any resources and link data. Reading is switched off, so
 * Json.NET uses this converter only when serializing. ResponseMessage.Serialize registers it for
 * its own type. WriteJson builds the envelope and calls WriteResource, which turns each resource's
 * stored string into a typed JSON value.
 */
using Newtonsoft.Json;
using System;
using System.Linq;

namespace Dratavo.IoT.Protocols.Stacks.Lwm2m
{
    public class ResourceJsonConverter : JsonConverter
    {
        private readonly Type[] types;

        public ResourceJsonConverter(params Type[] types)
        {
            this.types = types;
        }

        /// <summary>
        /// With CanRead false, Json.NET deserializes the listed types without this converter, so
        /// ReadJson is never reached.
        /// </summary>
        public override bool CanRead => false;

        public override bool CanConvert(Type objectType)
        {
            // Only an exact type match counts, so subclasses of a listed type are not converted.
            return types.Any(t => t == objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotImplementedException("Unnecessary because CanRead is false. The type will skip the converter.");
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var pr = value as ResponseMessage;
            writer.WriteStartObject();
            writer.WritePropertyName("mid");
            serializer.Serialize(writer, pr.MessageId);
            writer.WritePropertyName("did");
            serializer.Serialize(writer, pr.DeviceId);
            // dpid is left out entirely when DeviceType is null or empty.
            if (!string.IsNullOrEmpty(pr.DeviceType))
            {
                writer.WritePropertyName("dpid");
                serializer.Serialize(writer, pr.DeviceType);
            }

            writer.WritePropertyName("trid");
            serializer.Serialize(writer, pr.TransactionId);

            writer.WritePropertyName("body");

            writer.WriteStartObject();
            // ErrorMsg takes precedence: Status is written only when ErrorMsg is null, so the body
            // never carries both.
            if (pr.ErrorMsg != null)
            {
                writer.WritePropertyName("ErrorMsg");
                serializer.Serialize(writer, pr.ErrorMsg);
            }
            else
            {
                writer.WritePropertyName("Status");
                serializer.Serialize(writer, pr.Status);
            }

            if (pr.Resource != null)
            {
                // For the two notify message IDs the key is built from the first resource's object
                // id and instance (object 3, instance 0 gives "3_0"); every other message uses the
                // key "Resource".
                writer.WritePropertyName(pr.MessageId == "NotifyObjectHat" || pr.MessageId == "NotifyObjectSens"
                    ? $"{pr.Resource[0].GetObjId()}_{pr.Resource[0].GetObjInstance()}"
                    : "Resource");
                // A single resource is written as a bare value; a list of any other length becomes
                // an object keyed by each item's GetName(), and an empty list gives {}.
                if (pr.Resource.Count == 1)
                {
                    WriteResource(pr.Resource[0], writer, serializer);
                }
                else
                {
                    writer.WriteStartObject();
                    foreach (var item in pr.Resource)
                    {
                        writer.WritePropertyName(item.GetName());
                        WriteResource(item, writer, serializer);
                    }

                    writer.WriteEndObject();
                }
            }

            if (pr.LinkData != null)
            {
                writer.WritePropertyName("LinkData");
                serializer.Serialize(writer, pr.LinkData);
            }

            // The first call closes body and the second closes the outer object.
            writer.WriteEndObject();
            writer.WriteEndObject();
        }

        private void WriteResource(Resource item, JsonWriter writer, JsonSerializer serializer)
        {
            // Int and time values are parsed to long, float to double and bool through
            // Convert.ToBoolean. String and byte-array values are written as stored. A value that
            // does not parse throws out of WriteJson, and an unlisted DataType throws
            // ArgumentOutOfRangeException.
            switch (item.Type)
            {
                case DataType.IntData:
                case DataType.TimeData:
                    serializer.Serialize(writer, long.Parse(item.Value));
                    break;
                case DataType.FloatData:
                    serializer.Serialize(writer, double.Parse(item.Value));
                    break;
                case DataType.BoolData:
                    serializer.Serialize(writer, Convert.ToBoolean(item.Value));
                    break;
                case DataType.StringData:
                    serializer.Serialize(writer, item.Value);
                    break;
                case DataType.ByteArrayData:
                    serializer.Serialize(writer, item.Value);
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
