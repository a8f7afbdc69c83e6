namespace Dratavo.CloudLink.Contracts.SecurityTokens
{
    using System;
    using System.ServiceModel;

    using Dratavo.CloudLink.Abstractions.LegacyContracts;
    using Dratavo.CloudLink.Abstractions.LegacyContracts.SecurityTokens.Requests;
    using Dratavo.CloudLink.Abstractions.LegacyContracts.SecurityTokens.Responses;

    /// <summary>
    /// CloudLink Security Token Service Context Service Contract.
    /// </summary>
    [ServiceContract]
    public interface IRemoteSecurityTokenServiceContext
    {
        /// <summary>
        /// Creates a new instance of a security token service context with the specified connection details.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns>Context identifier.</returns>
        /// <exception cref="CloudLinkFault{InvalidParameterFault}">Something went wrong.</exception>
        [FaultContract(typeof(CloudLinkFault))]
        [OperationContract]
        Guid CreateSecurityTokenServiceContext(CreateSecurityTokenServiceContextRequest request);

        /// <summary>
        /// Issues a token through a security token service.
        /// In case an empty Relying Party Identifier is specified, it is assumed that the request will include a pre-build Security Token Request.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns>Request security token response.</returns>
        /// <exception cref="CloudLinkFault{Exception}">Something went wrong.</exception>
        [FaultContract(typeof(CloudLinkFault))]
        [OperationContract]
        IssueTokenResponse IssueToken(IssueTokenRequest request);
    }
}
