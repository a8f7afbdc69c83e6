/*
 * Splits a distinguished-name string into relative distinguished name components through a helper,
 * upper-cases each component's type, and filters for common names. GetCommonNames returns an empty
 * sequence for null or empty input without calling the helper.
 */
using System.Collections.Generic;
using System.Linq;
using Dratavo.Cryptography.DistinguishedName;

namespace Dratavo.Cryptography.Implementation.DistinguishedName
{
    public class DistinguishedNameParser : IDistinguishedNameParser
    {
        public IEnumerable<string> GetCommonNames(string distinguishedName)
        {
            return string.IsNullOrEmpty(distinguishedName) ? Enumerable.Empty<string>() :
                GetRdnComponents(distinguishedName, "CN");
        }

        public IEnumerable<RdnComponent> GetRdnComponents(string distinguishedName)
        {
            List<RdnComponent> list = DistinguishedNameParserHelper.GetRdnComponents(distinguishedName).ToList();
            list.ForEach(x => x.Type = x.Type.ToUpper());
            return list;
        }
        
        private IEnumerable<string> GetRdnComponents(string distinguishedName, string rdnType)
        {
            // The exact match against "CN" depends on the upper-casing done in the public
            // overload.
            return GetRdnComponents(distinguishedName).Where(c => c.Type == rdnType).Select(c => c.Value);
        }
    }
}
