/*
 * Forwards directory operations from the client to the server through a transport service. Each
 * public method names its matching remote operation with an expression and hands its request to
 * one shared helper. The helper sends the request and either returns the reply's payload or throws
 * the reply's exception. If that exception's data holds the "ConfigurationRequired" key, the
 * helper first broadcasts the last stored LDAP connection info as an add-directory call and then
 * retries once. That info is stored by AddDirectory or SetLdapConnectionInfoToBroadcast; until one
 * of them runs, the field is null.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Dratavo.CloudLink.Abstractions.Data;
using Dratavo.CloudLink.Abstractions.Directory;
using Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices;
using Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Responses;
using Dratavo.CloudLink.Abstractions.Transport;

namespace Dratavo.CloudLink.Client.DirectoryServices
{
    /// <summary>
    /// Provides functionality to communicate directory service objects
    /// between CloudLink Client and CloudLink Server.
    /// </summary>
    public sealed class DirectoryService : IDirectoryService
    {
        private readonly ITransportService _transport;
        /// <summary>
        /// Holds the most recent connection info from AddDirectory or
        /// SetLdapConnectionInfoToBroadcast, and GetResponse replays it when the server reports
        /// that configuration is required.
        /// </summary>
        private LdapConnectionInfo ldapConnectionInfo;

        /// <summary>
        /// Initializes a new instance of the <see cref="DirectoryService"/> class.
        /// </summary>
        /// <param name="transport">Identifies a contract to communicate with CloudLink Server.</param>
        public DirectoryService(ITransportService transport)
        {
            _transport = transport ?? throw new ArgumentNullException(nameof(transport));
        }

        /// <inheritdoc />
        public DirectoryResponse AddDirectory(LdapConnectionInfo request)
        {
            // Stored before sending, so a later ConfigurationRequired reply on any other call can
            // replay this same info.
            this.ldapConnectionInfo = request;
            // Uses Broadcast delivery, while every other call here uses the helper's default of
            // AnyNode.
            return GetResponse<LdapConnectionInfo, DirectoryResponse>(
                request,
                ds => ds.AddDirectory,
                RequestDeliveryType.Broadcast);
        }

        /// <inheritdoc />
        public PrincipalAttributeCollection GetUserAttributes(UserAttributesRequest request)
        {
            return GetResponse<UserAttributesRequest, PrincipalAttributeCollection>(request, ds => ds.GetUserAttributes);
        }

        /// <inheritdoc />
        public IEnumerable<UserPrincipal> GetUsers(DirectorySearchRequest request)
        {
            // Same pattern as the other lookups: only the request and result types and the remote
            // name change.
            return GetResponse<DirectorySearchRequest, IEnumerable<UserPrincipal>>(request, ds => ds.GetUsers);
        }

        /// <inheritdoc />
        public IEnumerable<UserPrincipal> GetBatchUsers(DirectoryBulkSearchRequest request)
        {
            return GetResponse<DirectoryBulkSearchRequest, IEnumerable<UserPrincipal>>(request, ds => ds.GetBatchUsers);
        }

        /// <inheritdoc />
        public IEnumerable<UserPrincipal> GetUsersByDN(DirectorySearchRequest request)
        {
            return GetResponse<DirectorySearchRequest, IEnumerable<UserPrincipal>>(request, ds => ds.GetUsersByDN);
        }

        /// <inheritdoc />
        public IEnumerable<GroupPrincipal> GetGroups(DirectorySearchRequest request)
        {
            return GetResponse<DirectorySearchRequest, IEnumerable<GroupPrincipal>>(request, ds => ds.GetGroups);
        }

        /// <inheritdoc />
        public IEnumerable<GroupPrincipal> GetBatchGroups(DirectoryBulkSearchRequest request)
        {
            return GetResponse<DirectoryBulkSearchRequest, IEnumerable<GroupPrincipal>>(request, ds => ds.GetBatchGroups);
        }

        /// <inheritdoc />
        public PrincipalAttributeCollection GetPrincipalAttributeCollection(PrincipalAttributeCollectionRequest request)
        {
            return GetResponse<PrincipalAttributeCollectionRequest, PrincipalAttributeCollection>(request,
                ds => ds.GetPrincipalAttributeCollection);
        }

        /// <inheritdoc />
        public void SetLdapConnectionInfoToBroadcast(LdapConnectionInfo ldapInfo)
        {
            // Only records the info. Nothing is sent until a ConfigurationRequired reply makes
            // GetResponse broadcast it.
            ldapConnectionInfo = ldapInfo;
        }

        /// <summary>
        /// The expression is never invoked. It only identifies which remote operation to call by
        /// name.
        /// </summary>
        private TResponse GetResponse<TRequest, TResponse>(TRequest request,
            Expression<Func<IDirectoryService, Func<TRequest, TResponse>>> expression,
            RequestDeliveryType requestDeliveryType = RequestDeliveryType.AnyNode)
        {
            // A null request is rejected before any transport call is made.
            if (request is null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // The remote name comes from the method group in the expression, for example ds =>
            // ds.GetUsers for GetUsers.
            var response = _transport.RequestResponse<TRequest, TResponse>(RemoteAction.GetName(expression), request,
                requestDeliveryType);
            if (response?.Exception is not null)
            {
                // Only this data key triggers the re-registration and retry. Any other exception
                // is thrown straight away.
                if (response.Exception.Data is not null &&
                    response.Exception.Data.Contains("ConfigurationRequired"))
                {
                    Expression<Func<IDirectoryService, Func<LdapConnectionInfo, DirectoryResponse>>> addDirExp = ds => ds.AddDirectory;
                    // The add-directory reply is discarded, so its result shows only in whether
                    // the retry below succeeds.
                    _transport.RequestResponse<LdapConnectionInfo, DirectoryResponse>(RemoteAction.GetName(addDirExp),
                                                                                      ldapConnectionInfo,
                                                                                      RequestDeliveryType.Broadcast);
                    // The original request is sent once more; if that reply also carries an
                    // exception, it is thrown below.
                    response = _transport.RequestResponse<TRequest, TResponse>(RemoteAction.GetName(expression), request,
                        requestDeliveryType);
                    // A retry without an exception returns its payload. Otherwise control falls
                    // through and throws the retry's exception.
                    if (response?.Exception is null)
                    {
                        return response.Response;
                    }
                }

                // Throws the exception object carried in the reply.
                throw response.Exception;
            }

            // Reached only when the first reply carries no exception.
            return response.Response;
        }
    }
}
