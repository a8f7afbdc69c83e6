using System.Formats.Asn1;
using System.Security.Cryptography;

namespace Dratavo.Cryptography.ASN1
{
    /// <summary>
    /// Walks DER data one element at a time in document order. StepInto moves to the first child of the current
    /// constructed element; StepOver moves past the current element, climbing out of every container it ends.
    /// NestingLevel counts the containers around the current element (0 for the outermost one).
    /// </summary>
    public class DERReader
    {
        private readonly byte[] _data;
        private Locator _position;

        public DERReader(byte[] data)
        {
            _data = data ?? throw new ArgumentNullException(nameof(data));
            _position = new Locator(0, Array.Empty<int>());
        }

        /// <summary>
        /// The current place; a saved value can be set back to return there.
        /// </summary>
        public Locator Position
        {
            get => _position;
            set => _position = value ?? throw new ArgumentNullException(nameof(value));
        }

        public int NestingLevel => _position.ContainerEnds.Length;

        /// <summary>
        /// The whole encoding (tag, length and contents) of the current element.
        /// </summary>
        public AsnEncodedData RawData
        {
            get
            {
                ReadHeader(out _, out _, out var length);
                return new AsnEncodedData(_data.AsSpan(_position.Offset, length).ToArray());
            }
        }

        /// <summary>
        /// The decoded current element: an Oid, a bool, a byte[] (the bits of a BIT STRING or the octets of an
        /// OCTET STRING) or a string; null for any other type.
        /// </summary>
        public object Value
        {
            get
            {
                var tag = ReadHeader(out _, out _, out var length);
                var element = _data.AsSpan(_position.Offset, length);
                if (tag.TagClass != TagClass.Universal || tag.IsConstructed)
                {
                    return null;
                }

                var type = (UniversalTagNumber)tag.TagValue;
                switch (type)
                {
                    case UniversalTagNumber.ObjectIdentifier:
                        return new Oid(AsnDecoder.ReadObjectIdentifier(element, AsnEncodingRules.BER, out _));
                    case UniversalTagNumber.Boolean:
                        return AsnDecoder.ReadBoolean(element, AsnEncodingRules.BER, out _);
                    case UniversalTagNumber.BitString:
                        return AsnDecoder.ReadBitString(element, AsnEncodingRules.BER, out _, out _);
                    case UniversalTagNumber.OctetString:
                        return AsnDecoder.ReadOctetString(element, AsnEncodingRules.BER, out _);
                    case UniversalTagNumber.UTF8String:
                    case UniversalTagNumber.PrintableString:
                    case UniversalTagNumber.IA5String:
                    case UniversalTagNumber.VisibleString:
                    case UniversalTagNumber.NumericString:
                    case UniversalTagNumber.T61String:
                    case UniversalTagNumber.BMPString:
                        return AsnDecoder.ReadCharacterString(element, AsnEncodingRules.BER, type, out _);
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Moves to the first child of the current element, or past it when it is empty.
        /// </summary>
        public void StepInto()
        {
            var tag = ReadHeader(out var contentOffset, out var contentLength, out _);
            if (!tag.IsConstructed)
            {
                throw new InvalidOperationException("The current element has no children.");
            }

            var start = _position.Offset + contentOffset;
            _position = Climb(start, _position.ContainerEnds.Append(start + contentLength).ToArray());
        }

        /// <summary>
        /// Moves past the current element and its children.
        /// </summary>
        /// <returns>True when the next element is a sibling; false when a container or the data ended.</returns>
        public bool StepOver()
        {
            var level = NestingLevel;
            ReadHeader(out _, out _, out var length);
            _position = Climb(_position.Offset + length, _position.ContainerEnds);
            return NestingLevel == level && _position.Offset < _data.Length;
        }

        private static Locator Climb(int offset, int[] ends)
        {
            var depth = ends.Length;
            while (depth > 0 && offset >= ends[depth - 1])
            {
                depth--;
            }

            return new Locator(offset, depth == ends.Length ? ends : ends.Take(depth).ToArray());
        }

        private Asn1Tag ReadHeader(out int contentOffset, out int contentLength, out int length)
        {
            if (_position.Offset >= _data.Length)
            {
                throw new InvalidOperationException("The reader is past the end of the data.");
            }

            var tag = AsnDecoder.ReadEncodedValue(_data.AsSpan(_position.Offset), AsnEncodingRules.BER, out contentOffset, out contentLength, out length);
            if (length != contentOffset + contentLength)
            {
                throw new CryptographicException("Indefinite lengths are not allowed in DER.");
            }

            return tag;
        }

        /// <summary>
        /// A saved place in the data: the current element's offset and the ends of the containers around it.
        /// </summary>
        public sealed class Locator
        {
            internal Locator(int offset, int[] containerEnds)
            {
                Offset = offset;
                ContainerEnds = containerEnds;
            }

            internal int Offset { get; }

            internal int[] ContainerEnds { get; }
        }
    }
}
