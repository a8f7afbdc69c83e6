// Stands in for the Lextm.SharpSnmpLib package (not served): the SNMP data types with their BER (ASN.1) encoding.
using System.Net;
using System.Numerics;
using System.Text;

namespace Lextm.SharpSnmpLib
{
    /// <summary>SNMP type codes; each value is the BER tag of the type.</summary>
    public enum SnmpType
    {
        Integer32 = 0x02,
        OctetString = 0x04,
        Null = 0x05,
        ObjectIdentifier = 0x06,
        Sequence = 0x30,
        IPAddress = 0x40,
        Counter32 = 0x41,
        Gauge32 = 0x42,
        TimeTicks = 0x43,
        Opaque = 0x44,
        Counter64 = 0x46,
        Unsigned32 = 0x47,
        NoSuchObject = 0x80,
        NoSuchInstance = 0x81,
        EndOfMibView = 0x82,
        GetRequestPdu = 0xA0,
        GetNextRequestPdu = 0xA1,
        ResponsePdu = 0xA2,
        SetRequestPdu = 0xA3,
        TrapV1Pdu = 0xA4,
        GetBulkRequestPdu = 0xA5,
        InformRequestPdu = 0xA6,
        TrapV2Pdu = 0xA7,
        ReportPdu = 0xA8,
        Unknown = 0xFFFF
    }

    public enum VersionCode
    {
        V1 = 0,
        V2 = 1,
        V3 = 3
    }

    public enum GenericCode
    {
        ColdStart = 0,
        WarmStart = 1,
        LinkDown = 2,
        LinkUp = 3,
        AuthenticationFailure = 4,
        EgpNeighborLoss = 5,
        EnterpriseSpecific = 6
    }

    public enum ErrorCode
    {
        NoError = 0,
        TooBig = 1,
        NoSuchName = 2,
        BadValue = 3,
        ReadOnly = 4,
        GenError = 5
    }

    public interface ISnmpData
    {
        SnmpType TypeCode { get; }

        /// <summary>The content octets (without tag and length).</summary>
        byte[] GetContent();
    }

    public static class SnmpDataExtensions
    {
        /// <summary>Tag, length and content of the value.</summary>
        public static byte[] ToBytes(this ISnmpData data) => Ber.Encode((int)data.TypeCode, data.GetContent());
    }

    public sealed class Integer32 : ISnmpData, IEquatable<Integer32>
    {
        private readonly int value;
        public Integer32(int value) => this.value = value;
        public SnmpType TypeCode => SnmpType.Integer32;
        public int ToInt32() => value;
        public byte[] GetContent() => Ber.SignedContent(value);
        public bool Equals(Integer32 other) => other != null && other.value == value;
        public override bool Equals(object obj) => Equals(obj as Integer32);
        public override int GetHashCode() => value.GetHashCode();
        public override string ToString() => value.ToString();
    }

    /// <summary>The unsigned 32-bit types (Counter32, Gauge32, TimeTicks) share one encoding.</summary>
    public abstract class Unsigned32Data : ISnmpData
    {
        private readonly uint value;
        protected Unsigned32Data(uint value) => this.value = value;
        public abstract SnmpType TypeCode { get; }
        public uint ToUInt32() => value;
        public byte[] GetContent() => Ber.UnsignedContent(value);
        public override bool Equals(object obj) => obj is Unsigned32Data other && other.TypeCode == TypeCode && other.value == value;
        public override int GetHashCode() => HashCode.Combine(TypeCode, value);
        public override string ToString() => value.ToString();
    }

    public sealed class Counter32 : Unsigned32Data
    {
        public Counter32(uint value) : base(value) { }
        public override SnmpType TypeCode => SnmpType.Counter32;
    }

    public sealed class Gauge32 : Unsigned32Data
    {
        public Gauge32(uint value) : base(value) { }
        public override SnmpType TypeCode => SnmpType.Gauge32;
    }

    public sealed class TimeTicks : Unsigned32Data
    {
        public TimeTicks(uint value) : base(value) { }
        public override SnmpType TypeCode => SnmpType.TimeTicks;
    }

    public sealed class Counter64 : ISnmpData
    {
        private readonly ulong value;
        public Counter64(ulong value) => this.value = value;
        public SnmpType TypeCode => SnmpType.Counter64;
        public ulong ToUInt64() => value;
        public byte[] GetContent() => Ber.UnsignedContent(value);
        public override bool Equals(object obj) => obj is Counter64 other && other.value == value;
        public override int GetHashCode() => value.GetHashCode();
        public override string ToString() => value.ToString();
    }

    public sealed class OctetString : ISnmpData, IEquatable<OctetString>
    {
        private readonly byte[] raw;
        public OctetString(string content) : this(Encoding.UTF8.GetBytes(content ?? string.Empty)) { }
        public OctetString(byte[] raw) => this.raw = raw ?? [];
        public SnmpType TypeCode => SnmpType.OctetString;
        public byte[] GetRaw() => (byte[])raw.Clone();
        public byte[] GetContent() => raw;
        public bool Equals(OctetString other) => other != null && raw.AsSpan().SequenceEqual(other.raw);
        public override bool Equals(object obj) => Equals(obj as OctetString);
        public override int GetHashCode() => ToString().GetHashCode();
        public override string ToString() => Encoding.UTF8.GetString(raw);
    }

    public sealed class IP : ISnmpData
    {
        private readonly IPAddress address;
        public IP(string address) : this(IPAddress.Parse(address)) { }
        public IP(IPAddress address) => this.address = address;
        public IP(byte[] raw) => address = new IPAddress(raw);
        public SnmpType TypeCode => SnmpType.IPAddress;
        public IPAddress ToIPAddress() => address;
        public byte[] GetContent() => address.MapToIPv4().GetAddressBytes();
        public override bool Equals(object obj) => obj is IP other && other.address.Equals(address);
        public override int GetHashCode() => address.GetHashCode();
        public override string ToString() => address.ToString();
    }

    public sealed class Null : ISnmpData
    {
        public SnmpType TypeCode => SnmpType.Null;
        public byte[] GetContent() => [];
        public override string ToString() => "Null";
    }

    /// <summary>The SNMPv2 exception values an agent puts in place of a value (NoSuchObject, NoSuchInstance, EndOfMibView).</summary>
    public sealed class NoSuchData : ISnmpData
    {
        public NoSuchData(SnmpType typeCode) => TypeCode = typeCode;
        public SnmpType TypeCode { get; }
        public byte[] GetContent() => [];
        public override string ToString() => TypeCode.ToString();
    }

    public sealed class ObjectIdentifier : ISnmpData, IEquatable<ObjectIdentifier>, IComparable<ObjectIdentifier>
    {
        private readonly uint[] numerical;

        public ObjectIdentifier(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                throw new ArgumentException("An OID cannot be empty", nameof(text));
            }
            numerical = text.Trim('.').Split('.').Select(uint.Parse).ToArray();
            if (numerical.Length < 2)
            {
                throw new ArgumentException($"OID {text} has less than two arcs", nameof(text));
            }
        }

        public ObjectIdentifier(uint[] numerical) => this.numerical = (uint[])numerical.Clone();

        public SnmpType TypeCode => SnmpType.ObjectIdentifier;

        public uint[] ToNumerical() => (uint[])numerical.Clone();

        public byte[] GetContent()
        {
            var bytes = new List<byte>();
            Ber.AppendBase128(bytes, numerical[0] * 40 + numerical[1]);
            for (int i = 2; i < numerical.Length; i++)
            {
                Ber.AppendBase128(bytes, numerical[i]);
            }
            return bytes.ToArray();
        }

        internal static ObjectIdentifier FromContent(ReadOnlySpan<byte> content)
        {
            var arcs = new List<uint>();
            uint current = 0;
            foreach (var b in content)
            {
                current = (current << 7) | (uint)(b & 0x7F);
                if ((b & 0x80) == 0)
                {
                    if (arcs.Count == 0)
                    {
                        uint first = Math.Min(current / 40, 2);
                        arcs.Add(first);
                        arcs.Add(current - first * 40);
                    }
                    else
                    {
                        arcs.Add(current);
                    }
                    current = 0;
                }
            }
            return new ObjectIdentifier(arcs.ToArray());
        }

        public bool Equals(ObjectIdentifier other) => other != null && numerical.AsSpan().SequenceEqual(other.numerical);
        public override bool Equals(object obj) => Equals(obj as ObjectIdentifier);
        public override int GetHashCode()
        {
            var hash = new HashCode();
            foreach (var n in numerical) hash.Add(n);
            return hash.ToHashCode();
        }

        public int CompareTo(ObjectIdentifier other) => numerical.AsSpan().SequenceCompareTo(other.numerical);
        public override string ToString() => string.Join('.', numerical);
    }

    /// <summary>One variable binding: an OID with its value (null when the value is not known yet, sent as Null).</summary>
    public sealed class Variable
    {
        public Variable(ObjectIdentifier id) : this(id, null) { }

        public Variable(ObjectIdentifier id, ISnmpData data)
        {
            Id = id;
            Data = data ?? new Null();
        }

        public ObjectIdentifier Id { get; }
        public ISnmpData Data { get; }

        public override string ToString() => $"Variable: Id: {Id}; Data: {Data}";
    }

    /// <summary>BER tag/length/value encoding and decoding of the SNMP subset.</summary>
    internal static class Ber
    {
        public static byte[] Encode(int tag, byte[] content)
        {
            var bytes = new List<byte>(content.Length + 6) { (byte)tag };
            if (content.Length < 0x80)
            {
                bytes.Add((byte)content.Length);
            }
            else
            {
                var length = UnsignedBytes((ulong)content.Length);
                bytes.Add((byte)(0x80 | length.Length));
                bytes.AddRange(length);
            }
            bytes.AddRange(content);
            return bytes.ToArray();
        }

        public static byte[] Sequence(int tag, params byte[][] items) => Encode(tag, items.SelectMany(i => i).ToArray());

        public static byte[] SignedContent(long value) => new BigInteger(value).ToByteArray(isUnsigned: false, isBigEndian: true);

        /// <summary>Unsigned values get a leading zero when their top bit is set, so they do not read as negative.</summary>
        public static byte[] UnsignedContent(ulong value) => new BigInteger(value).ToByteArray(isUnsigned: false, isBigEndian: true);

        private static byte[] UnsignedBytes(ulong value) => new BigInteger(value).ToByteArray(isUnsigned: true, isBigEndian: true);

        public static void AppendBase128(List<byte> bytes, uint value)
        {
            var groups = new Stack<byte>();
            groups.Push((byte)(value & 0x7F));
            value >>= 7;
            while (value > 0)
            {
                groups.Push((byte)(0x80 | (value & 0x7F)));
                value >>= 7;
            }
            bytes.AddRange(groups);
        }

        /// <summary>Reads one TLV at the position, moving past it.</summary>
        public static (int Tag, ReadOnlyMemory<byte> Content) Read(ReadOnlyMemory<byte> data, ref int position)
        {
            var span = data.Span;
            int tag = span[position++];
            int length = span[position++];
            if ((length & 0x80) != 0)
            {
                int count = length & 0x7F;
                length = 0;
                for (int i = 0; i < count; i++)
                {
                    length = (length << 8) | span[position++];
                }
            }
            if (position + length > data.Length)
            {
                throw new SnmpException("Truncated BER data");
            }
            var content = data.Slice(position, length);
            position += length;
            return (tag, content);
        }

        public static List<(int Tag, ReadOnlyMemory<byte> Content)> ReadAll(ReadOnlyMemory<byte> data)
        {
            var items = new List<(int, ReadOnlyMemory<byte>)>();
            int position = 0;
            while (position < data.Length)
            {
                items.Add(Read(data, ref position));
            }
            return items;
        }

        public static long ToSigned(ReadOnlySpan<byte> content) => (long)new BigInteger(content, isUnsigned: false, isBigEndian: true);

        public static ulong ToUnsigned(ReadOnlySpan<byte> content) => (ulong)new BigInteger(content, isUnsigned: true, isBigEndian: true);

        /// <summary>
        /// Opaque values and unknown tags throw here, while SharpSnmpLib has its own Opaque type.
        /// </summary>
        public static ISnmpData Decode(int tag, ReadOnlyMemory<byte> content) => (SnmpType)tag switch
        {
            SnmpType.Integer32 => new Integer32((int)ToSigned(content.Span)),
            SnmpType.OctetString => new OctetString(content.ToArray()),
            SnmpType.Null => new Null(),
            SnmpType.ObjectIdentifier => ObjectIdentifier.FromContent(content.Span),
            SnmpType.IPAddress => new IP(content.ToArray()),
            SnmpType.Counter32 => new Counter32((uint)ToUnsigned(content.Span)),
            SnmpType.Gauge32 or SnmpType.Unsigned32 => new Gauge32((uint)ToUnsigned(content.Span)),
            SnmpType.TimeTicks => new TimeTicks((uint)ToUnsigned(content.Span)),
            SnmpType.Counter64 => new Counter64(ToUnsigned(content.Span)),
            SnmpType.NoSuchObject or SnmpType.NoSuchInstance or SnmpType.EndOfMibView => new NoSuchData((SnmpType)tag),
            _ => throw new SnmpException($"Unsupported BER type 0x{tag:X2}")
        };
    }

    public class SnmpException : Exception
    {
        public SnmpException(string message) : base(message) { }
    }
}
