/*
 * Fetches the first value of a named attribute from an LDAP search result. It yields null instead
 * of throwing when the name is null or empty, the attribute is missing or the attribute has no
 * values.
 */
using System;
using System.DirectoryServices.Protocols;

namespace Dratavo.DirectoryServices
{
    internal static class DirectoryServicesExtensionMethods
    {
        public static object GetFirstValue(this SearchResultEntry entry, string attributeName)
        {
            if (entry == null)
            {
                throw new ArgumentNullException("entry");
            }

            if (string.IsNullOrEmpty(attributeName))
            {
                return null;
            }

            if (!entry.Attributes.Contains(attributeName))
            {
                return null;
            }

            DirectoryAttribute attribute = entry.Attributes[attributeName];

            if (attribute == null || attribute.Count <= 0)
            {
                return null;
            }

            // Later values of a multi-valued attribute are ignored.
            return attribute[0];
        }
    }
}
