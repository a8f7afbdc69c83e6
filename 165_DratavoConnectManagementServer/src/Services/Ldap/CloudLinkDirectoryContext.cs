/*
 * Forwards directory operations to a remote LDAP context hosted by a Cloud Link agent. The
 * constructor maps the connection settings, asks the remote service to create a context with
 * retries, and keeps the returned id, which every later request carries. Results are mapped back
 * into local principal models, and group lookups are cached by principal SID when a cache is
 * supplied. Transport errors are translated into service exceptions in the constructor and in
 * Authenticate; the other calls let them propagate unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Grpc.Core;
using Polly;
using Polly.Retry;
using Serilog;
using Dratavo.CloudLink.Abstractions.DirectoryServices;
using Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices;
using Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Requests;
using Dratavo.Connect.CloudLinkIntegration;
using Dratavo.Connect.Directories;
using Dratavo.Connect.Directories.Schema;
using Dratavo.Connect.Directories.Models;
using Dratavo.Connect.ManagementServer.DataStructures.Settings.Directories;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using GroupPrincipal = Dratavo.Connect.Directories.Models.GroupPrincipal;
using PrincipalBase = Dratavo.Connect.Directories.Models.PrincipalBase;
using UserPrincipal = Dratavo.Connect.Directories.Models.UserPrincipal;

namespace Dratavo.Connect.ManagementServer.Services.Ldap
{
    public class CloudLinkDirectoryContext : IDirectoryServiceContext, IDisposable
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);
        /// <summary>
        /// Retries broker errors other than Unauthenticated, and InvalidOperationException, up to 3
        /// more times after waits of 2, 4 and 8 seconds. That is at most 4 attempts and about 14
        /// seconds of waiting.
        /// </summary>
        private static readonly RetryPolicy CreateContextRetryPolicy = Policy
            .Handle<RpcException>(e => e.StatusCode != StatusCode.Unauthenticated)
            .Or<InvalidOperationException>()
            .WaitAndRetry(3, attempt => TimeSpan.FromSeconds(Math.Pow(2, attempt)),
                (exception, timeSpan, retryCount, _) =>
                {
                    Log.Debug("Retry {RetryCount} after {TimeSpanSeconds} seconds due to exception: {ExceptionMessage}", retryCount, timeSpan.Seconds, exception.Message);
                });

        private readonly Guid contextId;
        private readonly string cloudLinkAgentName;
        private readonly IRemoteContextService remoteContextService;
        private DirectoryUserGroupsCache userGroupsCache;

        public CloudLinkDirectoryContext(ICloudLinkConnectionFactory factory, LdapConnectionConfiguration connectionInfo, DirectoryUserGroupsCache userGroupsCache = null)
        {
            cloudLinkAgentName = connectionInfo.CloudLinkAgent.Name;
            remoteContextService = factory.CreateRemoteContextService(connectionInfo.CloudLinkAgent.ClaId);
            this.userGroupsCache = userGroupsCache;
            var cloudLinkLdapConfig = LdapCloudLinkMapper.Map(connectionInfo);
            var result = CreateContextRetryPolicy.ExecuteAndCapture(() => remoteContextService.CreateContext(new LdapConnectionInfoRequest
            {
                LdapConnectionInfo = cloudLinkLdapConfig
            }));
            // If the last attempt still failed, the translated exception is thrown, so no instance
            // exists without a context id.
            if (result.Outcome == OutcomeType.Failure)
                throw HandleException(result.FinalException);
            contextId = result.Result;
        }

        public void Dispose()
        {
            //Nothing to do
        }

        /// <summary>
        /// No schema is available locally, so callers reading Schema get null.
        /// </summary>
        public Schema Schema => null;

        /// <summary>
        /// The user name is LDAP-escaped, and the password is sent as Base64 of its UTF-8 bytes,
        /// with null left as null. Errors are translated, logged and reported as null, the same as
        /// a failed login.
        /// </summary>
        public UserPrincipal Authenticate(string userName, string password)
        {
            try
            {
                var response = remoteContextService.Authenticate(new AuthenticateRequest
                {
                    Id = contextId,
                    UserName = LdapSearchUtilities.EscapeValue(userName),
                    Password = password == null ? null : Convert.ToBase64String(Encoding.UTF8.GetBytes(password))
                });
                return LdapCloudLinkMapper.MapUserPrincipal(response?.UserPrincipal);
            }
            catch (Exception ex)
            {
                var exception = HandleException(ex);
                Log.Error(exception, "Exception when authenticating LDAP user through Cloud Link");
                return null;
            }
        }

        /// <summary>
        /// Unlike Authenticate, this and the following lookups catch no errors, so RPC failures
        /// reach the caller as thrown. A missing response is passed to the mapper as null.
        /// </summary>
        public GroupPrincipal GetGroupBySid(string sid)
        {
            var groupPrincipal = remoteContextService.GetGroupBySid(new SidRequest
            {
                Id = contextId,
                Sid = sid
            });
            return LdapCloudLinkMapper.MapGroupPrincipal(groupPrincipal?.GroupPrincipal);
        }

        /// <summary>
        /// The cache is used only when one was supplied and bypassCache is false. Users and groups
        /// go to separate remote calls, and any other principal type throws NotSupportedException.
        /// The result is then stored under the principal's SID.
        /// </summary>
        public List<GroupPrincipal> GetPrincipalGroups(PrincipalBase principal, bool bypassCache = false)
        {
            if (!bypassCache && userGroupsCache != null)
            {
                if (userGroupsCache.TryGet(principal.Sid, out var groupsPrincipals))
                {
                    return groupsPrincipals;
                }
            }

            List<GroupPrincipal> groups;
            switch (principal)
            {
                case UserPrincipal up:
                    var response = remoteContextService.GetUserPrincipalGroups(new UserPrincipalRequest
                    {
                        Id = contextId,
                        UserPrincipal = LdapCloudLinkMapper.MapUserPrincipal(up)
                    });
                    groups = response?.GroupPrincipals?.Select(LdapCloudLinkMapper.MapGroupPrincipal).ToList();
                    break;
                case GroupPrincipal gp:
                    var gpResponse = remoteContextService.GetGroupPrincipalGroups(new GroupPrincipalRequest
                    {
                        Id = contextId,
                        GroupPrincipal = LdapCloudLinkMapper.MapGroupPrincipal(gp)
                    });
                    groups = gpResponse?.GroupPrincipals?.Select(LdapCloudLinkMapper.MapGroupPrincipal).ToList();
                    break;
                default:
                    throw new NotSupportedException($"Principle type {principal.GetType().Name} is not support by Cloud Link LDAP");
            }

            userGroupsCache?.Set(principal.Sid, groups);
            return groups;
        }

        public UserPrincipal GetUserBySid(string sid)
        {
            var resp = remoteContextService.GetUserBySid(new SidRequest
            {
                Id = contextId,
                Sid = sid
            });
            return LdapCloudLinkMapper.MapUserPrincipal(resp?.UserPrincipal);
        }

        public List<UserPrincipal> SearchUsersByGroupSid(string sid)
        {
            var resp = remoteContextService.GetGroupUsers(new SidRequest
            {
                Id = contextId,
                Sid = sid
            });
            // A missing response or list yields null rather than an empty list, here and in the
            // two searches below.
            return resp?.UserPrincipals?.Select(LdapCloudLinkMapper.MapUserPrincipal).ToList();
        }

        public List<GroupPrincipal> SearchGroups(string expression)
        {
            var response = remoteContextService.SearchGroups(new SearchExpressionRequest
            {
                Id = contextId,
                Expression = expression
            });
            return response?.GroupPrincipals?.Select(LdapCloudLinkMapper.MapGroupPrincipal).ToList();
        }

        public List<UserPrincipal> SearchUsers(string expression)
        {
            var response = remoteContextService.SearchUsers(new SearchExpressionRequest
            {
                Id = contextId,
                Expression = expression
            });
            return response?.UserPrincipals?.Select(LdapCloudLinkMapper.MapUserPrincipal).ToList();
        }

        /// <summary>
        /// Maps agent unavailability, an unreachable broker and a token certificate mismatch to
        /// service exceptions with their error codes. Anything else is returned unchanged for the
        /// caller to throw or log.
        /// </summary>
        private Exception HandleException(Exception ex)
        {
            switch (ex)
            {
                case InvalidOperationException:
                    return new UnavailableServiceException(WebEntities.ErrorCode.UnAvailableServiceCloudLinkAgent, $"Cloud Link Agent {cloudLinkAgentName} is unavailable");
                case RpcException { StatusCode: StatusCode.Unavailable }:
                    return new UnavailableServiceException(WebEntities.ErrorCode.UnAvailableServiceCloudLinkBroker, "Cloud Link Broker is unreachable");
                case RpcException { StatusCode: StatusCode.Unauthenticated }:
                    return new FailedServiceCallException(WebEntities.ErrorCode.CloudLinkBrokerTokenCertMismatch, "Cloud Link Broker Token Signature certificate mismatch");
                default:
                    return ex;
            }
        }
    }
}
