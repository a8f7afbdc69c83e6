using Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices;

namespace Dratavo.CloudLink.Services.Api.Services
{
    /// <summary>
    /// Defines methods for accessing an LDAP connection information repository.
    /// </summary>
    public interface ILdapConnectionInfoRepository
    {
        /// <summary>
        /// Adds an <see cref="LdapConnectionInfo"/> instance to the repository.
        /// </summary>
        /// <param name="ldapConnectionInfo">An <see cref="LdapConnectionInfo"/> instance.</param>
        /// <returns>The unique key for a specified <paramref name="ldapConnectionInfo"/>.</returns>
        string Add(LdapConnectionInfo ldapConnectionInfo);

        /// <summary>
        /// Gets the <see cref="LdapConnectionInfo"/> instance that is identified by a specified <paramref name="key"/>.
        /// </summary>
        /// <param name="key">The unique key.</param>
        /// <returns>An <see cref="LdapConnectionInfo"/> instance that has a unique identifier of <paramref name="key"/>.</returns>
        LdapConnectionInfo GetByKey(string key);
    }
}
