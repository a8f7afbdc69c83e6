using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using log4net;

namespace Dratavo.IoT.Protocols.Stacks.Lwm2m
{
    public class JsonDataSerializer : IDataSerializer
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public List<Resource> Deserialize(byte[] buffer, int offset, int bufferLen, int objId, int instance)
        {
            try
            {
                var json = Encoding.UTF8.GetString(buffer, offset, buffer.Length - offset);
                var obj = JsonConvert.DeserializeObject<JsonBody>(json,
                    new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore,
                        MissingMemberHandling = MissingMemberHandling.Ignore
                    });
                var resources = new List<Resource>();
                foreach (var item in obj.Resources)
                {
                    var id = item.Name;
                    var resource = new Resource(string.Format("{0}_{1}", objId, id));
                    resource.SetObjInstance(instance);

                    switch (resource.Type)
                    {
                        case DataType.IntData:
                        case DataType.TimeData:
                            resource.SetValue(Convert.ToInt64(item.DigitValue).ToString(), DataType.IntData);
                            break;
                        case DataType.FloatData:
                            resource.SetValue(item.DigitValue.ToString(), DataType.FloatData);
                            break;
                        case DataType.BoolData:
                            resource.SetValue(item.BoleanValue.ToString(), DataType.BoolData);
                            break;
                        case DataType.ByteArrayData:
                            resource.SetValue(item.StringValue, DataType.ByteArrayData);
                            break;
                        case DataType.StringData:
                            resource.SetValue(item.StringValue, DataType.StringData);
                            break;
                        case DataType.ObjLink:
                            resource.SetValue(item.ObjLinkValue, DataType.ObjLink);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    resources.Add(resource);
                }

                return resources;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message ?? "");
                return null;
            }
        }

        public byte[] Serialize(List<Resource> resources, out int bytesUsed, int instance)
        {
            var objId = resources[0].GetObjId();
            var baseName = instance == -1 ? string.Format("/{0}/", objId) : string.Format("/{0}/{1}/", objId, instance);
            var obj = new JsonBody { Resources = new List<ResourceData>(), BaseName = baseName };
            foreach (var item in resources)
            {
                var instId = item.GetResourceInstance();
                var name = instId == -1 ? string.Format("{0}", item.GetResourceId()) : string.Format("{0}/{1}", item.GetResourceId(), instId);
                var resource = new ResourceData { Name = name, Type = item.Type };

                switch (item.Type)
                {
                    case DataType.IntData:
                    case DataType.TimeData:
                        resource.DigitValue = long.Parse(item.Value);
                        break;
                    case DataType.FloatData:
                        resource.DigitValue = double.Parse(item.Value);
                        break;
                    case DataType.BoolData:
                        resource.BoleanValue = string.Equals(item.Value, "true", StringComparison.OrdinalIgnoreCase);
                        resource.DigitValue = Double.MaxValue;
                        break;
                    case DataType.StringData:
                    case DataType.ByteArrayData:
                        resource.StringValue = item.Value;
                        break;
                    case DataType.ObjLink:
                        resource.ObjLinkValue = item.Value;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                obj.Resources.Add(resource);
            }

            var str = obj.Serialize();
            var bytes = Encoding.UTF8.GetBytes(str);
            bytesUsed = bytes.Length;
            return bytes;
        }

        public class JsonBody
        {
            [JsonProperty(PropertyName = "bn")]
            public string BaseName { get; set; }

            [JsonProperty(PropertyName = "bt")]
            public string BaseTime { get; set; }

            [JsonProperty(PropertyName = "e")]
            public List<ResourceData> Resources { get; set; }

            public string Serialize()
            {
                var setting = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                };
                return JsonConvert.SerializeObject(this, Formatting.None, setting);
            }
        }

        [JsonConverter(typeof(ResourceDataConverter))]
        public class ResourceData
        {
            [JsonProperty(PropertyName = "bv")]
            public bool BoleanValue { get; set; }

            [JsonProperty(PropertyName = "v")]
            public double DigitValue { get; set; }

            [JsonProperty(PropertyName = "n")]
            public string Name { get; set; }

            [JsonProperty(PropertyName = "ov")]
            public string ObjLinkValue { get; set; }

            [JsonProperty(PropertyName = "sv")]
            public string StringValue { get; set; }

            [JsonProperty(PropertyName = "t")]
            public int Time { get; set; }

            [JsonIgnore]
            public DataType Type { get; set; }
        }

        private class ResourceDataConverter : JsonConverter
        {
            public override bool CanRead
            {
                get { return false; }
            }

            public override bool CanConvert(Type objectType)
            {
                return (typeof(ResourceData).IsAssignableFrom(objectType));
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                throw new NotImplementedException("Unnecessary because CanRead is false. The type will skip the converter.");
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                var resNext = value as ResourceData;
                if (resNext == null)
                {
                    return;
                }

                writer.WriteStartObject();
                if (resNext.Name != null)
                {
                    writer.WritePropertyName("n");
                    serializer.Serialize(writer, resNext.Name);
                }

                switch (resNext.Type)
                {
                    case DataType.IntData:
                    case DataType.TimeData:
                        writer.WritePropertyName("v");
                        serializer.Serialize(writer, Convert.ToInt64(resNext.DigitValue));
                        break;
                    case DataType.FloatData:
                        writer.WritePropertyName("v");
                        serializer.Serialize(writer, resNext.DigitValue);
                        break;
                    case DataType.BoolData:
                        writer.WritePropertyName("bv");
                        serializer.Serialize(writer, resNext.BoleanValue);
                        break;
                    case DataType.StringData:
                    case DataType.ByteArrayData:
                        writer.WritePropertyName("sv");
                        serializer.Serialize(writer, resNext.StringValue);
                        break;
                    case DataType.ObjLink:
                        writer.WritePropertyName("ov");
                        serializer.Serialize(writer, resNext.ObjLinkValue);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                writer.WriteEndObject();
            }
        }
    }
}
