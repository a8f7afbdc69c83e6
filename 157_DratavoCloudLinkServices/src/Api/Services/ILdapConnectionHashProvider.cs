using Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices;

namespace Dratavo.CloudLink.Services.Api.Services
{
    /// <summary>
    /// Provides methods for computing a hash value for <see cref="LdapConnectionInfo"/> instances.
    /// </summary>
    internal interface ILdapConnectionHashProvider
    {
        /// <summary>
        /// Returns a hash value for the specified <see cref="LdapConnectionInfo"/> instance.
        /// </summary>
        /// <param name="ldapConnectionInfo">The <see cref="LdapConnectionInfo"/> instance.</param>
        /// <returns>A string that represents the hashed value.</returns>
        string GetHash(LdapConnectionInfo ldapConnectionInfo);
    }
}
