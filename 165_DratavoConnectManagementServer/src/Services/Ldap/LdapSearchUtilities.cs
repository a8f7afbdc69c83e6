/*
 * Escapes backslash, asterisk, parentheses and NUL into the \XX hex form used in LDAP filter
 * values, applying each replacement in turn to the running result.
 */
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.Connect.ManagementServer.Services.Ldap
{
    public static class LdapSearchUtilities
    {
        public static string EscapeValue(string value)
        {
            return new Dictionary<string, string>
            {
                {@"\", @"\5c"},
                {"*", @"\2a"},
                {"(", @"\28"},
                {")", @"\29"},
                {"\x00", @"\00"}
            }.Aggregate(value, (result, entry) => result.Replace(entry.Key, entry.Value));
        }
    }
}
