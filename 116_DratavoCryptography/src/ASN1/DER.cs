/*
 * Builds DER tag-length-value encodings. The two helpers tag octet strings with 0x04 and ASCII
 * printable strings with 0x13, then pass startIndex 0 to EncodeTLS. EncodeTLS writes the tag, a
 * definite length and the contents from startIndex onward.
 */
using System;

namespace Dratavo.Cryptography.ASN1
{
    public static class DER
    {
        public static byte[] EncodeOctetString(byte[] value)
        {
            const int startIndex = 0;
            return EncodeTLS(0x04, value, startIndex);
        }
        
        public static byte[] EncodePrintableString(string value)
        {
            const int startIndex = 0;
            return EncodeTLS(0x13, System.Text.Encoding.ASCII.GetBytes(value), startIndex);
        }

        public static byte[] EncodeTLS(byte type, byte[] contents, int startIndex)
        {
            var length = contents.Length - startIndex;
            var lengthBytes = BitConverter.GetBytes(length);
            var lengthLength = 1;
            for (var i = lengthBytes.Length - 1; i >= 0; --i)
            {
                if (lengthBytes[i] != 0)
                {
                    lengthLength = i + 1;
                    break;
                }
            }

            // Lengths below 0x80 take one short-form byte. Longer ones get a 0x80|count byte and
            // then the length bytes, most significant first. For example, 300 bytes on a
            // little-endian host gives lengthBytes 2C 01 00 00 and lengthLength 2, so the header
            // is tag, 82, 01, 2C, and the result is 304 bytes.
            var len = length >= 0x80 ? 2 + lengthLength + length : 2 + length;
            var encoded = new byte[len];
            encoded[0] = type;
            
            var index = 1;
            if (length < 0x80)
            {
                encoded[index++] = (byte) length;
            }
            else
            {
                encoded[index++] = (byte) (lengthLength | 0x80);
                
                for (var i = lengthLength - 1; i >= 0; --i)
                    encoded[index++] = lengthBytes[i];
            }

            Array.Copy(contents, startIndex, encoded, index, length);

            return encoded;
        }
    }
}
