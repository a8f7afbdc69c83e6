namespace Dratavo.InfoExtraction.Data.ModernAppInfoExtractionLogic
{
    using System;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Represents Base32 encoding defined in RFC 3548.
    /// </summary>
    ///
    /// <remarks>
    /// Crockford base is a flavor of base32 encoding which excludes I,L,O and U letters from the Base32 encoding by RFC
    /// 3548.
    /// </remarks>
    public static class Base32Encoding
    {
        /// <summary>
        /// The crockford base Character list
        /// </summary>
        private const string CrockfordBase32Alphabet = "0123456789ABCDEFGHJKMNPQRSTVWXYZ";

        /// <summary>
        /// Defines the padding character for Base32 encoding.
        /// </summary>
        private const char StandardPaddingChar = '=';

        /// <summary>
        /// Encodes the specified data.
        /// </summary>
        /// <param name="data">The data to encode.</param>
        /// <param name="padding">if set to <c>true</c> [padding].</param>
        /// <returns></returns>
        public static string EncodeCrockford(byte[] data, bool padding)
        {
            return Encode(data, CrockfordBase32Alphabet, padding);
        }

        /// <summary>
        /// Encodes the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="alphabet">The alphabet.</param>
        /// <param name="padding">if set to <c>true</c> [padding].</param>
        /// <returns></returns>
        private static string Encode(byte[] data, string alphabet, bool padding)
        {
            // A null array gives an empty string instead of throwing.
            if (data == null) return string.Empty;

            // The capacity is one character per 5 bits, at least 1, e.g. 8 bytes give ceil(64 / 5)
            // = 13.
            var encodedBase32String = new StringBuilder(Math.Max((int)Math.Ceiling((data.Length * 8.0) / 5), 1));

            // byte array length 8 as we are
            // building **ulong/64 bit** integer value out of it
            // hence need at least 8 byte array
            // containing one element in alphabets
            const int workingRange = 8;
            var alphabetArray = new byte[workingRange];
            var shiftingBuffer = new byte[workingRange];
            
            // Input is taken in 5-byte (40-bit) groups; the last group may be shorter.
            for (int index = 0; index < data.Length; index += 5)
            {
                int bytes = Math.Min(data.Length - index, 5);

                Array.Copy(alphabetArray, shiftingBuffer, alphabetArray.Length);
                // The group goes to the high end of the buffer, one zero byte short of the end;
                // after the reversal and the little-endian read its bytes sit in big-endian order
                // above a zero low byte.
                Array.Copy(data, index, shiftingBuffer, shiftingBuffer.Length - (bytes + 1), bytes);
                Array.Reverse(shiftingBuffer);
                var suptains = BitConverter.ToUInt64(shiftingBuffer, 0);

                // The offsets step down by 5 while above 3, so a full group gives 8 characters (43
                // down to 8) and a 3-byte group gives 5 (27 down to 7); 8 bytes give 8 + 5 = 13.
                for (int bitOffset = ((bytes + 1) * 8) - 5; bitOffset > 3; bitOffset -= 5)
                {
                    encodedBase32String.Append(alphabet[(int)((suptains >> bitOffset) & 31)]);
                }
            }

            if (padding)
            {
                // Padding rounds the length up to a multiple of 8 with '=', e.g. 13 characters get
                // 3 pad characters.
                encodedBase32String.Append(string.Empty.PadRight(encodedBase32String.Length % 8 == 0 ? 0 : 8 - (encodedBase32String.Length % 8), StandardPaddingChar));
            }

            return encodedBase32String.ToString();
        }
    }
}
