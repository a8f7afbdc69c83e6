/*
 * Writes a MuxMsg to JSON and supports no reading. For the vpn destination it decodes the payload
 * as UTF-8 text, masks the value after a "prk" key, strips every double quote and writes the
 * result as VpnPayload. For any other destination it writes the destination and the payload type
 * instead. Both forms end with the message's Message fields.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Dratavo.Comm.Protocol;
using Dratavo.TelnoNex.DataTypes.Messages;

namespace Dratavo.TelnoNex.DataTypes.Serialization
{
    internal sealed class MuxMsgVpnJsonConverter : JsonConverter<MuxMsg>
    {
        private static readonly string PrkKey = "\"prk\"";

        public override MuxMsg Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            throw new NotSupportedException();
        }

        public override void Write(Utf8JsonWriter writer, MuxMsg value, JsonSerializerOptions options)
        {
            if (value.Destination == "net.dratavo.vpn")
            {
                var data = new byte[value.Payload.Length];
                // Only the first Payload.Length bytes of the buffer are copied and decoded.
                Array.Copy(value.Payload.GetBuffer(), 0, data, 0, value.Payload.Length);
                string res = Encoding.UTF8.GetString(data);

                var index = res.IndexOf(PrkKey);
                if (index > -1)
                {
                    // Trace for {"prk":"abc","x":1}: index is 1, startIndex lands on the opening
                    // quote at 7 and endIndex on the closing quote at 11, so the text becomes
                    // {"prk":*******","x":1}, and after quote removal {prk:*******,x:1}.
                    var startIndex = res.Substring(index + PrkKey.Length).IndexOf("\"") + index + PrkKey.Length;
                    var endIndex = res.Substring(startIndex + 1).IndexOf("\"") + startIndex + 1;
                    var builder = new StringBuilder();
                    builder.Append(res, 0, startIndex);
                    builder.Append("*******");
                    builder.Append(res, endIndex, res.Length - endIndex);
                    res = builder.ToString();
                }

                res = res.Replace("\"", string.Empty);
                writer.WriteStartObject();
                writer.WriteString("VpnPayload", res);
                writer.WritePropertyName("Message");
                // Serialized through the Message type with default options, so it writes the base
                // message fields.
                JsonSerializer.Serialize(writer, (Message)value);
                writer.WriteEndObject();
                return;
            }
            writer.WriteStartObject();
            writer.WriteString("Destination", value.Destination);
            writer.WriteString("PayloadType", value.PayloadType.ToString());
            writer.WritePropertyName("Message");
            JsonSerializer.Serialize(writer, (Message)value);
            writer.WriteEndObject();
        }
    }
}
