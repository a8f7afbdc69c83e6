namespace Dratavo.CloudLink.Contracts.DirectoryServices
{
    using System;
    using System.ServiceModel;

    using Dratavo.CloudLink.Abstractions.LegacyContracts;
    using Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Requests;

    /// <summary>
    /// CloudLink Remote Context Service Contract.
    /// </summary>
    [ServiceContract]
    public interface IRemoteContextService : IRemoteContext
    {
        /// <summary>
        /// Creates a new instance of a directory services context with the specified connection details.
        /// </summary>
        /// <param name="ldapConnectionInfoRequest">The LDAP connection information request.</param>
        /// <returns>Context identifier.</returns>
        /// <exception cref="CloudLinkFault{InvalidParameterFault}">Something went wrong.</exception>
        [OperationContract]
        [FaultContract(typeof(CloudLinkFault))]
        Guid CreateContext(LdapConnectionInfoRequest ldapConnectionInfoRequest);
    }
}
