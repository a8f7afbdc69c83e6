using System;

namespace Dratavo.Utilities
{
    /// <summary>
    /// Hex text of byte arrays (certificate thumbprints and hashes). Declared nowhere in Dratavo.Utilities (271),
    /// so it is written here from its callers in X509CertificateBindingManager.
    /// </summary>
    internal static class HexString
    {
        public static string Create(byte[] bytes)
        {
            return Convert.ToHexString(bytes);
        }

        public static byte[] GetBytes(string hex)
        {
            return Convert.FromHexString(hex);
        }
    }
}
