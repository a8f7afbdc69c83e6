using System.Collections.Generic;
using System.Linq;

namespace Dratavo.Cryptography.DistinguishedName
{
    /// <summary>
    /// Represents a custom C# implementation of distinguished name parser.
    /// </summary>
    public class DistinguishedNameParser : IDistinguishedNameParser
    {
        /// <summary>
        /// Returns a collection of common names found in a distinguished name.
        /// </summary>
        /// <param name="distinguishedName">
        /// The distinguished name to be parsed.
        /// <para />
        /// <b>Required.</b>
        /// </param>
        public IEnumerable<string> GetCommonNames(string distinguishedName)
        {
            // Null or empty input gives an empty sequence instead of throwing.
            if (string.IsNullOrEmpty(distinguishedName))
            {
                return Enumerable.Empty<string>();
            }

            return GetRdnComponents(distinguishedName, "CN");
        }

        /// <summary>
        /// Returns a collection of RDN components.
        /// </summary>
        /// <param name="distinguishedName">
        /// The distinguished name to be parsed.
        /// <para />
        /// <b>Required.</b>
        /// </param>
        public IEnumerable<RdnComponent> GetRdnComponents(string distinguishedName)
        {
            // ToList is needed both for ForEach and so that the upper-cased types persist in the
            // objects returned, not just in one enumeration.
            List<RdnComponent> components = DistinguishedNameParserHelper.GetRdnComponents(distinguishedName).ToList();

            // Only types are normalized, so "cn" matches "CN" below. Values keep their case.
            components.ForEach(x => x.Type = x.Type.ToUpper());

            return components;
        }

        private IEnumerable<string> GetRdnComponents(string distinguishedName, string rdnType)
        {
            // Every matching component is returned, in the order the helper yields them.
            return
                GetRdnComponents(distinguishedName)
                    .Where(c => c.Type == rdnType)
                        .Select(c => c.Value);
        }
    }
}
