// Stands in for SyslogNet.Client's serializers: ISyslogMessageSerializer and the RFC 5424 and
// RFC 3164 message formats, writing a message's bytes to a stream.
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace SyslogNet.Client.Serialization
{
    public interface ISyslogMessageSerializer
    {
        void Serialize(SyslogMessage message, Stream stream);
    }

    /// <summary>
    /// RFC 5424: &lt;PRI&gt;1 TIMESTAMP HOSTNAME APP-NAME PROCID MSGID STRUCTURED-DATA [BOM MSG].
    /// Header fields are printable US-ASCII cut to their RFC lengths; empty ones become "-".
    /// </summary>
    public class SyslogRfc5424MessageSerializer : ISyslogMessageSerializer
    {
        private const string NilValue = "-";

        public void Serialize(SyslogMessage message, Stream stream)
        {
            var timestamp = message.DateTimeOffset.HasValue
                ? message.DateTimeOffset.Value.ToString("yyyy-MM-dd'T'HH:mm:ss.ffffffK", CultureInfo.InvariantCulture)
                : NilValue;
            var header = string.Join(" ",
                $"<{message.Priority}>1",
                timestamp,
                HeaderField(message.HostName, 255),
                HeaderField(message.AppName, 48),
                HeaderField(message.ProcId, 128),
                HeaderField(message.MsgId, 32),
                NilValue);
            Write(stream, Encoding.ASCII.GetBytes(header));
            if (!string.IsNullOrEmpty(message.Message))
            {
                stream.WriteByte((byte)' ');
                // The UTF-8 byte order mark tells the receiver the MSG part is UTF-8.
                Write(stream, Encoding.UTF8.GetPreamble());
                Write(stream, Encoding.UTF8.GetBytes(message.Message));
            }
        }

        private static string HeaderField(string value, int maxLength)
        {
            if (string.IsNullOrEmpty(value))
            {
                return NilValue;
            }

            var sb = new StringBuilder(Math.Min(value.Length, maxLength));
            foreach (var c in value)
            {
                if (c >= 33 && c <= 126)
                {
                    sb.Append(c);
                    if (sb.Length == maxLength)
                    {
                        break;
                    }
                }
            }

            return sb.Length == 0 ? NilValue : sb.ToString();
        }

        private static void Write(Stream stream, byte[] bytes) => stream.Write(bytes, 0, bytes.Length);
    }

    /// <summary>
    /// RFC 3164 (BSD syslog): &lt;PRI&gt;Mmm dd hh:mm:ss HOSTNAME TAG[PROCID]: MSG, in ASCII with the
    /// day padded by a space and the tag cut to 32 alphanumeric characters.
    /// </summary>
    public class SyslogRfc3164MessageSerializer : ISyslogMessageSerializer
    {
        public void Serialize(SyslogMessage message, Stream stream)
        {
            var timestamp = (message.DateTimeOffset ?? DateTimeOffset.Now).ToLocalTime();
            var sb = new StringBuilder();
            sb.Append('<').Append(message.Priority).Append('>');
            sb.Append(timestamp.ToString("MMM ", CultureInfo.InvariantCulture));
            sb.Append(timestamp.Day.ToString(CultureInfo.InvariantCulture).PadLeft(2));
            sb.Append(timestamp.ToString(" HH:mm:ss ", CultureInfo.InvariantCulture));
            sb.Append(string.IsNullOrEmpty(message.HostName) ? "-" : message.HostName.Replace(' ', '_'));
            sb.Append(' ');

            var tag = new StringBuilder();
            foreach (var c in message.AppName ?? string.Empty)
            {
                if (char.IsAsciiLetterOrDigit(c) && tag.Length < 32)
                {
                    tag.Append(c);
                }
            }
            sb.Append(tag);
            if (!string.IsNullOrEmpty(message.ProcId))
            {
                sb.Append('[').Append(message.ProcId).Append(']');
            }
            sb.Append(": ").Append(message.Message);

            var bytes = Encoding.ASCII.GetBytes(sb.ToString());
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
