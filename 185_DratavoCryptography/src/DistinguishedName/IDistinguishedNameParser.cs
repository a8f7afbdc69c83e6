using System.Collections.Generic;

namespace Dratavo.Cryptography.DistinguishedName
{
    /// <summary>
    /// Parses distinguished name strings such as "CN=Device 1,OU=Devices,O=Dratavo".
    /// </summary>
    public interface IDistinguishedNameParser
    {
        /// <summary>
        /// Returns the values of every CN component, in the order they appear.
        /// </summary>
        IEnumerable<string> GetCommonNames(string distinguishedName);

        /// <summary>
        /// Returns every attribute type and value pair, in the order they appear.
        /// </summary>
        IEnumerable<RdnComponent> GetRdnComponents(string distinguishedName);
    }
}
