/*
 * Adds GetFirstValue to LDAP search entries. It returns the first value of the named attribute, or
 * null when the name is null or empty, the attribute is missing, or it holds no values. A null
 * entry throws ArgumentNullException. The returned object is whatever the attribute collection
 * holds, so callers cast or test its type.
 */
using System;
using System.DirectoryServices.Protocols;

namespace Dratavo.Connect.ManagementServer.Services.Ldap
{
    internal static class DirectoryServicesExtensionMethods
    {
        /// <exception cref="ArgumentNullException">When <paramref name="entry"/> is null.</exception>
        public static object GetFirstValue(this SearchResultEntry entry, string attributeName)
        {
            if (entry == null)
            {
                throw new ArgumentNullException(nameof(entry));
            }

            if (string.IsNullOrEmpty(attributeName))
            {
                return null;
            }

            if (!entry.Attributes.Contains(attributeName))
            {
                return null;
            }

            var resultAttributes = entry.Attributes[attributeName];

            if (resultAttributes is not { Count: > 0 })
            {
                return null;
            }

            return resultAttributes[0];
        }
    }
}
