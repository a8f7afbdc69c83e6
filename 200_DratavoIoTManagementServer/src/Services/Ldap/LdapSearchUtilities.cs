using System.Linq;

namespace Dratavo.IoT.ManagementServer.Services.Ldap
{
    /// <summary>
    /// Defines the <see cref="LdapSearchUtilities" />.
    /// </summary>
    public static class LdapSearchUtilities
    {
        /// <summary>
        /// The EscapeValue.
        /// </summary>
        /// <param name="value">The value<see cref="string" />.</param>
        /// <returns>The <see cref="string" />.</returns>
        public static string EscapeValue(string value)
        {
            // Each special character becomes a backslash plus two hex digits, for example "a*(b)"
            // becomes "a\2a\28b\29". The backslash is replaced first, so the escapes added after it
            // are not escaped again. A null value throws.
            return new System.Collections.Generic.Dictionary<string, string>
            {
                ["\\"] = "\\5c",
                ["*"] = "\\2a",
                ["("] = "\\28",
                [")"] = "\\29",
                ["\0"] = "\\00"
            }.Aggregate(value, (result, entry) => result.Replace(entry.Key, entry.Value));
        }
    }
}
