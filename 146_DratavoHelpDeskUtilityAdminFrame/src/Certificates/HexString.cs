// The hex helper the linked 009 X509CertificateBindingManager calls; 009's own one uses Convert.ToHexString, which
// .NET Framework lacks. Goes away once 009 also targets net48 and is referenced instead of linked.
namespace Dratavo.Utilities
{
    using System;
    using System.Linq;

    internal static class HexString
    {
        public static string Create(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", string.Empty);
        }

        public static byte[] GetBytes(string hex)
        {
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
        }
    }
}
