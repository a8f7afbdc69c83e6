/*
 * Converts between byte arrays and strings of two hex digits per byte, writing upper-case and
 * reading either case.
 */
using System.Globalization;
using System.Text;

namespace Dratavo.Cryptography;

internal static class HexString
{
    public static string Create(byte[] data)
    {
        if (data == null)
        {
            throw new ArgumentNullException(nameof(data));
        }

        var hexString = new StringBuilder(data.Length * 2);

        foreach (var d in data)
        {
            // X2 pads each byte to two upper-case digits, so 10 becomes "0A" and the output length
            // stays fixed.
            hexString.AppendFormat("{0:X2}", d);
        }

        return hexString.ToString();
    }

    public static byte[] GetBytes(string data)
    {
        if (data == null)
        {
            throw new ArgumentNullException(nameof(data));
        }

        if (data.Length % 2 != 0)
        {
            throw new FormatException("The provided hex string has an invalid length.");
        }

        var result = new byte[data.Length / 2];

        for (var i = 0; i < result.Length; i++)
        {
            // Pair i starts at offset 2i, so "0AFF" yields 0x0A, then 0xFF.
            result[i] = byte.Parse(data.Substring(i*2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        }

        return result;
    }
}
