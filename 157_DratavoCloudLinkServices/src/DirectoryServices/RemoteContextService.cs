/*
 * Exposes directory lookups, authentication and password changes to remote callers through Guid
 * handles to LDAP connection settings. A caller first registers settings with CreateContext, which
 * hashes them, checks the server with the host access validator, tests them by opening one
 * context, and returns a Guid; equal settings get back the same Guid. Every other operation reads
 * that Guid from its request and looks up the stored settings in GetContext. It then opens a fresh
 * directory context for just that call and converts the result to a contract type before the
 * context is disposed. The two static dictionaries are shared by all instances and guarded by one
 * lock on ConnectionMap.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using CommonServiceLocator;
using Dratavo.CloudLink.Common;
using Dratavo.CloudLink.Abstractions.LegacyContracts;
using Dratavo.CloudLink.Contracts.DirectoryServices;
using Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices;
using Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Requests;
using Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Responses;
using Dratavo.CloudLink.Services.DirectoryServices.Deprecated;
using Dratavo.DirectoryServices;
using Dratavo.DirectoryServices.Model;
using Dratavo.Utilities;
using Newtonsoft.Json;
using GroupPrincipal = Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.GroupPrincipal;
using UserPrincipal = Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.UserPrincipal;

namespace Dratavo.CloudLink.Services.DirectoryServices
{
    /// <summary>
    /// Holds no instance state: all instances share the static maps and services, so a Guid
    /// returned by one instance works with any other instance in the same process.
    /// </summary>
    public class RemoteContextService : IRemoteContextService, IRemoteContext
    {
        #region Constructors

        /// <summary>
        /// Resolves both services from the service locator once, when the type is first used; if
        /// either resolution throws, the type initializer fails and every later use of the class
        /// throws TypeInitializationException.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline", Justification = "By design")]
        static RemoteContextService()
        {
            // Maps a settings hash (from GetKey) to the Guid last handed out for settings with that
            // hash.
            ConnectionMap = new Dictionary<int, Guid>();
            // Maps each issued Guid to the entity form of its settings; GetContext reads it, and
            // CreateContext adds entries and removes them only when its test connection fails.
            ConnectionEntityMap = new Dictionary<Guid, Dratavo.DirectoryServices.Model.LdapConnectionInfo>();
            // Builds one directory context per call from stored settings; GetContext is its only
            // caller.
            ContextFactory = ServiceLocator.Current.GetInstance<IDirectoryService>();
            // Consulted by CreateContext only for the server of settings that are new or changed;
            // operations that use an already issued Guid do not check the server again.
            HostAccessValidator = ServiceLocator.Current.GetInstance<IHostAccessValidator>();
        }

        #endregion

        #region Fields

        public const int CacheExpirationInMinutes = 60; 
        static readonly IDirectoryService ContextFactory;
        /// <summary>
        /// Both maps are plain Dictionary instances, not concurrent ones, so every read and write
        /// of them in this class happens inside lock (ConnectionMap).
        /// </summary>
        static readonly IDictionary<Int32, Guid> ConnectionMap;
        static readonly IDictionary<Guid, Dratavo.DirectoryServices.Model.LdapConnectionInfo> ConnectionEntityMap;
        static readonly IHostAccessValidator HostAccessValidator;

        #endregion

        #region IRemoteContextService Members

        /// <summary>
        /// Gets the default schema.
        /// </summary>
        public SchemaResponse GetDefaultSchema(RoutableRequest request)
        {
            // Every public operation starts with a null check like this, so a null request fails
            // before GetContext touches the shared maps.
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            // The context lives only for this call; a Guid that was not registered through
            // CreateContext makes GetContext throw ArgumentException before any directory access.
            using (IDirectoryServiceContext context = GetContext(request.Id))
            {
                // ToContract runs inside the using block, so the schema is converted while the
                // context is still open.
                return new SchemaResponse { Schema = context.GetDefaultSchema().ToContract() };
            }
        }

        /// <summary>
        /// Authenticates a user. If authentication fails, an exception is thrown.
        /// </summary>
        public UserPrincipalResponse Authenticate(AuthenticateRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            using (IDirectoryServiceContext context = GetContext(request.Id))
            {
                // The password goes through TextUtils.FromUnreadableString before it reaches the
                // context; the other authentication and password methods treat their passwords the
                // same way.
                return new UserPrincipalResponse { UserPrincipal = context.Authenticate(request.UserName, TextUtils.FromUnreadableString(request.Password)).ToContract() };
            }
        }

        /// <summary>
        /// Authenticates a user. If authentication fails, an exception is thrown.
        /// </summary>
        public SsoUserAuthenticationResponse Authenticate(SsoAuthenticationRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            using (var context = GetContext(request.Id))
            {
                // Unlike the other Authenticate overload, which returns a user principal, this one
                // returns the attribute collection the context yields for the SSO user.
                Dratavo.DirectoryServices.Model.PrincipalAttributeCollection principalAttributes = context.AuthenticateSsoUser(request.UserName, TextUtils.FromUnreadableString(request.Password));
                return new SsoUserAuthenticationResponse
                {
                    PrincipalAttributeCollection = principalAttributes
                      .ToContract()
                };
            }
        }        

        /// <summary>
        /// Changes the user's password.
        /// </summary>
        public void ChangePassword(ChangePasswordRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            using (IDirectoryServiceContext context = GetContext(request.Id))
            {
                // Returns nothing; any exception from the context propagates to the caller after
                // the using block has disposed the context.
                context.ChangePassword(request.UserName, TextUtils.FromUnreadableString(request.OldPassword), TextUtils.FromUnreadableString(request.NewPassword));
            }
        }

        /// <summary>
        /// Gets a user by name.
        /// </summary>
        public UserPrincipalResponse GetUser(NameRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            using (IDirectoryServiceContext context = GetContext(request.Id))
            {
                // GetUser, GetUserByAccountName and GetUserByPrincipalName share this shape and
                // differ only in which lookup the context runs on the given name.
                return new UserPrincipalResponse { UserPrincipal = context.GetUser(request.Name).ToContract() };
            }
        }

        /// <summary>
        /// Gets a user by account name.
        /// </summary>
        public UserPrincipalResponse GetUserByAccountName(NameRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            using (IDirectoryServiceContext context = GetContext(request.Id))
            {
                return new UserPrincipalResponse { UserPrincipal = context.GetUserByAccountName(request.Name).ToContract() };
            }
        }

        /// <summary>
        /// Gets a user by principal name.
        /// </summary>
        public UserPrincipalResponse GetUserByPrincipalName(NameRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            using (IDirectoryServiceContext context = GetContext(request.Id))
            {
                return new UserPrincipalResponse { UserPrincipal = context.GetUserByPrincipalName(request.Name).ToContract() };
            }
        }

        /// <summary>
        /// Gets a user by a SID.
        /// </summary>
        /// <param name="request">An object detailing the request.
        /// </param>
        /// <returns>An object detailing the requested resource.</returns>
        public UserPrincipalResponse GetUserBySid(SidRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            using (IDirectoryServiceContext context = GetContext(request.Id))
            {
                // The SID goes to the context unchanged; SidRequest also serves the group lookup
                // below and GetGroupUsers.
                return new UserPrincipalResponse { UserPrincipal = context.GetUserBySid(request.Sid).ToContract() };
            }
        }

        /// <summary>
        /// Gets a group by a SID.
        /// </summary>
        /// <param name="request">An object detailing the request.
        /// </param>
        /// <returns>An object detailing the requested resource.</returns>
        public GroupPrincipalResponse GetGroupBySid(SidRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            using (IDirectoryServiceContext context = GetContext(request.Id))
            {
                // Mirrors GetUserBySid but runs the group lookup and returns a group principal.
                return new GroupPrincipalResponse { GroupPrincipal = context.GetGroupBySid(request.Sid).ToContract() };
            }
        }

        /// <summary>Gets the SIDs of all groups to which a principal (user or group) belongs.</summary>
        /// <returns>
        /// An enumerable object containing the groups.
        /// </returns>
        /// <param name="principal">The principal to identify the groups for.</param>
        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists", Justification = "By design")]
        public List<string> GetPrincipalGroupsSids(PrincipalBaseRequest principal)
        {
            // The parameter is named principal rather than request, so the exception carries that
            // name.
            if (principal == null)
            {
                throw new ArgumentNullException("principal");
            }
            using (IDirectoryServiceContext context = GetContext(principal.Id))
            {
                // Returns the context's list as it is, with no conversion to contract types; only
                // the principal is turned into an entity with ToEntity before the lookup.
                return context.GetPrincipalGroupsSids(principal.PrincipalBase.ToEntity());
            }
        }

        /// <summary>
        /// Gets a user's profile.
        /// </summary>
        public UserPrincipalResponse GetSsoUser(NameRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            using (var context = GetContext(request.Id))
            {
                // Same flow as GetUser, but it runs the context's SSO user lookup on the name.
                return new UserPrincipalResponse { UserPrincipal = context.GetSsoUser(request.Name).ToContract() };
            }
        }

        /// <summary>
        /// checks if a user is a member of any of groups specified
        /// </summary>
        public IsMemberOfAnyGroupsResponse IsMemberOfAnyGroups(IsMemberOfAnyGroupsRequest request)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Retrieves the collection of groups the input principal belongs to.
        /// </summary>
        /// <returns>
        /// Collection of groups.
        /// </returns>
        public GroupPrincipalsResponse GetPrincipalGroups(PrincipalBaseRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            using (IDirectoryServiceContext context = GetContext(request.Id))
            {
                // ToArray forces the lazy Select to run now; without it the groups would be
                // enumerated after the using block had disposed the context.
                return new GroupPrincipalsResponse
                {
                    GroupPrincipals = context.GetPrincipalGroups(request.PrincipalBase.ToEntity()).Select(g => g.ToContract()).ToArray()
                };
            }
        }

        /// <summary>
        /// Gets a user collection from a wildcard string.
        /// </summary>
        public UserPrincipalsResponse SearchUsers(SearchExpressionRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            using (IDirectoryServiceContext context = GetContext(request.Id))
            {
                // The wildcard expression goes to the context untouched, and ToArray materialises
                // the converted users while the context is still open.
                return new UserPrincipalsResponse
                {
                    UserPrincipals = context.SearchUsers(request.Expression).Select(u => u.ToContract()).ToArray()
                };
            }
        }

        /// <summary>
        /// Gets a group collection from a wildcard string.
        /// </summary>
        public GroupPrincipalsResponse SearchGroups(SearchExpressionRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            using (IDirectoryServiceContext context = GetContext(request.Id))
            {
                // Same pattern as SearchUsers, applied to groups.
                return new GroupPrincipalsResponse
                {
                    GroupPrincipals =
                        context.SearchGroups(request.Expression).Select(g => g.ToContract()).ToArray()
                };
            }
        }

        /// <summary>
        /// Gets users from a specific group identifier.
        /// </summary>
        public UserPrincipalsResponse GetGroupUsers(SidRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            using (var context = GetContext(request.Id))
            {
                // Takes a group SID and returns the users the context reports for it, again
                // materialised before disposal.
                return new UserPrincipalsResponse
                {
                    UserPrincipals = context.GetGroupUsers(request.Sid).Select(u => u.ToContract()).ToArray()
                };
            }
        }

        /// <summary>
        /// Gets specific ldap object properties.
        /// </summary>
        public GetLdapObjectPropertiesResponse GetLdapObjectProperties(GetLdapObjectPropertiesRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            using (var context = GetContext(request.Id))
            {
                // PropertyNames is copied to an array for the context, and a null PropertyNames
                // makes the LINQ ToArray call throw ArgumentNullException. The properties are
                // returned as the context gives them, with no conversion.
                return new GetLdapObjectPropertiesResponse
                {
                    Properties = context.GetLdapObjectProperties(request.Filter, request.PropertyNames.ToArray())
                };
            }
        }

        /// <summary>
        /// Adds a certificate to a user.
        /// </summary>
        public void AddCertificate(AddCertificateRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            using (IDirectoryServiceContext context = GetContext(request.Id))
            {
                // The certificate content is passed on as received, keyed by the user name.
                context.AddCertificate(request.UserName, request.CertificateContent);
            }
        }

        /// <summary>
        /// Creates new instance of IDirectoryServiceConnection
        /// and returns its id.
        /// </summary>
        public Guid CreateContext(LdapConnectionInfoRequest ldapConnectionInfoRequest)
        {
            if (ldapConnectionInfoRequest == null)
            {
                throw new ArgumentNullException("ldapConnectionInfoRequest");
            }

            // Holding the lock across hashing, comparison, validation and the test connection
            // makes registration atomic. GetContext takes the same lock during the test, which
            // works because Monitor locks are reentrant for the thread that owns them.
            // Registrations from all callers therefore run one at a time.
            lock (ConnectionMap)
            {
                // The key is a hash of the settings, not the settings themselves, so different
                // settings may share it. Two requests with equal settings map to the same Guid. Any
                // change, including a different password, gives a new Guid, while the earlier Guid
                // stays registered.
                Int32 hash = GetKey(ldapConnectionInfoRequest.LdapConnectionInfo);

                // Host validation and the probe run only for a key not seen before, or one whose
                // stored settings differ from these. A known key with the same settings skips
                // straight to returning its existing Guid.
                if (IsNotKnownOrWasChanged(hash, ldapConnectionInfoRequest.LdapConnectionInfo))
                {
                    // The server check comes before anything is stored, so a rejected server
                    // leaves both maps unchanged.
                    if (!HostAccessValidator.IsAccessible(ldapConnectionInfoRequest.LdapConnectionInfo.Server))
                    {
                        throw new ArgumentException("Access to specified server was not enabled");
                    }

                    // A fresh Guid is issued even when the hash was already known with other
                    // settings, and the indexer assignment then points the hash at the new Guid.
                    var id = Guid.NewGuid();
                    ConnectionMap[hash] = id;
                    ConnectionEntityMap[id] = ldapConnectionInfoRequest.LdapConnectionInfo.ToEntity();

                    try
                    {
                        // The settings are registered first because GetContext can find them only
                        // by Guid. Creating a context and disposing it at once tests them before
                        // the Guid is handed out.
                        GetContext(id).DisposeSafely();
                    }
                    catch (Exception)
                    {
                        // On any failure both new entries are removed, and throw; rethrows the
                        // original exception with its stack trace intact.
                        ConnectionMap.Remove(hash);
                        ConnectionEntityMap.Remove(id);
                        throw;
                    }
                }

                // Reached both after a successful registration and when the settings were already
                // known, so it returns the current Guid for this hash.
                return ConnectionMap[hash];
            }
        }

        /// <summary>
        /// Folds the settings into one int with the step result = result * 397 XOR next value, so
        /// the order of the fields matters. For example, with Server null the seed is 1, and Port
        /// 389 then gives 1 * 397 XOR 389 = 8 before the enum hashes are folded in.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "To be reviewed")]
        static Int32 GetKey(Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.LdapConnectionInfo ldapConnectionInfo)
        {
            // The contract is converted to the entity first, so the hash is taken over the same
            // form that CreateContext stores and IsNotKnownOrWasChanged compares.
            var connectionInfo = ldapConnectionInfo.ToEntity();
            var result = connectionInfo.Server == null ? 1 : connectionInfo.Server.GetHashCode();
            // Multiplying past Int32.MaxValue wraps around unless the project turns on checked
            // arithmetic; only the resulting bit pattern is used as a key.
            result = (result * 397) ^ connectionInfo.Port;
            result = (result * 397) ^ connectionInfo.ProviderType.GetHashCode();
            result = (result * 397) ^ connectionInfo.EncryptionType.GetHashCode();
            result = (result * 397) ^ connectionInfo.AuthenticationType.GetHashCode();
            // A null UserCredential skips both steps. That gives a different hash than a
            // credential whose name and password are null, because that case still folds in 1
            // twice.
            if (connectionInfo.UserCredential != null)
            {
                // Null and empty names and passwords both contribute 1, so they hash alike, and
                // the same holds for RootContainer below. Because the password is part of the key,
                // changing it yields a different key.
                result = (result * 397) ^ (String.IsNullOrEmpty(connectionInfo.UserCredential.Name) ? 1 : connectionInfo.UserCredential.Name.GetHashCode());
                result = (result * 397) ^ (String.IsNullOrEmpty(connectionInfo.UserCredential.Password) ? 1 : connectionInfo.UserCredential.Password.GetHashCode());
            }
            result = (result * 397) ^ (String.IsNullOrEmpty(connectionInfo.RootContainer) ? 1 : connectionInfo.RootContainer.GetHashCode());
            result = (result * 397) ^ connectionInfo.AcceptUntrustedCertificate.GetHashCode();
            // A null Schema, or any null attribute group inside it, skips that group's steps
            // entirely; within a group only a null attribute name maps to 1, while an empty one is
            // hashed like any other string.
            if (connectionInfo.Schema != null)
            {
                if (connectionInfo.Schema.GeneralAttributes != null)
                {
                    result = (result * 397) ^ (connectionInfo.Schema.GeneralAttributes.ObjectClassAttributeName != null
                        ? connectionInfo.Schema.GeneralAttributes.ObjectClassAttributeName.GetHashCode() : 1);
                    result = (result * 397) ^ (connectionInfo.Schema.GeneralAttributes.ObjectClassUserAttributeValue != null
                        ? connectionInfo.Schema.GeneralAttributes.ObjectClassUserAttributeValue.GetHashCode() : 1);
                    result = (result * 397) ^ (connectionInfo.Schema.GeneralAttributes.ObjectClassGroupAttributeValue != null
                        ? connectionInfo.Schema.GeneralAttributes.ObjectClassGroupAttributeValue.GetHashCode() : 1);
                }
                if (connectionInfo.Schema.GroupAttributes != null)
                {
                    result = (result * 397) ^ (connectionInfo.Schema.GroupAttributes.IdAttributeName != null
                        ? connectionInfo.Schema.GroupAttributes.IdAttributeName.GetHashCode() : 1);
                    result = (result * 397) ^ (connectionInfo.Schema.GroupAttributes.CommonNameAttributeName != null
                        ? connectionInfo.Schema.GroupAttributes.CommonNameAttributeName.GetHashCode() : 1);
                    result = (result * 397) ^ (connectionInfo.Schema.GroupAttributes.AccountNameAttributeName != null
                        ? connectionInfo.Schema.GroupAttributes.AccountNameAttributeName.GetHashCode() : 1);
                    result = (result * 397) ^ (connectionInfo.Schema.GroupAttributes.EmailAttributeName != null
                        ? connectionInfo.Schema.GroupAttributes.EmailAttributeName.GetHashCode() : 1);
                    result = (result * 397) ^ (connectionInfo.Schema.GroupAttributes.SearchPattern != null
                        ? connectionInfo.Schema.GroupAttributes.SearchPattern.GetHashCode() : 1);
                    result = (result * 397) ^ (connectionInfo.Schema.GroupAttributes.AddUserSearchPattern != null
                        ? connectionInfo.Schema.GroupAttributes.AddUserSearchPattern.GetHashCode() : 1);
                    result = (result * 397) ^ (connectionInfo.Schema.GroupAttributes.MemberAttributeName != null
                        ? connectionInfo.Schema.GroupAttributes.MemberAttributeName.GetHashCode() : 1);
                    result = (result * 397) ^ (connectionInfo.Schema.GroupAttributes.NestedGroupAttributeName != null
                        ? connectionInfo.Schema.GroupAttributes.NestedGroupAttributeName.GetHashCode() : 1);
                    result = (result * 397) ^ (connectionInfo.Schema.GroupAttributes.GuidAttributeName != null 
                        ? connectionInfo.Schema.GroupAttributes.GuidAttributeName.GetHashCode() : 1);

                }
                if (connectionInfo.Schema.RootDseAttributes != null)
                {
                    result = (result * 397) ^ (connectionInfo.Schema.RootDseAttributes.DefaultNamingContextAttributeName != null
                        ? connectionInfo.Schema.RootDseAttributes.DefaultNamingContextAttributeName.GetHashCode() : 1);
                }
                if (connectionInfo.Schema.UserAttributes != null)
                {
                    result = (result * 397) ^ (connectionInfo.Schema.UserAttributes.IdAttributeName != null
                        ? connectionInfo.Schema.UserAttributes.IdAttributeName.GetHashCode() : 1);
                    result = (result * 397) ^ (connectionInfo.Schema.UserAttributes.CommonNameAttributeName != null
                        ? connectionInfo.Schema.UserAttributes.CommonNameAttributeName.GetHashCode() : 1);
                    result = (result * 397) ^ (connectionInfo.Schema.UserAttributes.AccountNameAttributeName != null
                        ? connectionInfo.Schema.UserAttributes.AccountNameAttributeName.GetHashCode() : 1);
                    result = (result * 397) ^ (connectionInfo.Schema.UserAttributes.EmailAttributeName != null
                        ? connectionInfo.Schema.UserAttributes.EmailAttributeName.GetHashCode() : 1);
                    result = (result * 397) ^ (connectionInfo.Schema.UserAttributes.SearchPattern != null
                        ? connectionInfo.Schema.UserAttributes.SearchPattern.GetHashCode() : 1);
                    result = (result * 397) ^ (connectionInfo.Schema.UserAttributes.AddUserSearchPattern != null
                        ? connectionInfo.Schema.UserAttributes.AddUserSearchPattern.GetHashCode() : 1);
                    result = (result * 397) ^ (connectionInfo.Schema.UserAttributes.UserPrincipalNameAttributeName != null
                        ? connectionInfo.Schema.UserAttributes.UserPrincipalNameAttributeName.GetHashCode() : 1);
                    result = (result * 397) ^ (connectionInfo.Schema.UserAttributes.PasswordLastSetTimeAttributeName != null
                        ? connectionInfo.Schema.UserAttributes.PasswordLastSetTimeAttributeName.GetHashCode() : 1);
                    result = (result * 397) ^ (connectionInfo.Schema.UserAttributes.FirstNameAttributeName != null
                        ? connectionInfo.Schema.UserAttributes.FirstNameAttributeName.GetHashCode() : 1);
                    result = (result * 397) ^ (connectionInfo.Schema.UserAttributes.MiddleNameAttributeName != null
                        ? connectionInfo.Schema.UserAttributes.MiddleNameAttributeName.GetHashCode() : 1);
                    result = (result * 397) ^ (connectionInfo.Schema.UserAttributes.LastNameAttributeName != null
                        ? connectionInfo.Schema.UserAttributes.LastNameAttributeName.GetHashCode() : 1);
                    result = (result * 397) ^ (connectionInfo.Schema.UserAttributes.PhoneNumberAttributeName != null
                        ? connectionInfo.Schema.UserAttributes.PhoneNumberAttributeName.GetHashCode() : 1);
                    result = (result * 397) ^ (connectionInfo.Schema.UserAttributes.SsoSearchPattern != null
                        ? connectionInfo.Schema.UserAttributes.SsoSearchPattern.GetHashCode() : 1);
                    result = (result * 397) ^ (connectionInfo.Schema.UserAttributes.GuidAttributeName != null
                        ? connectionInfo.Schema.UserAttributes.GuidAttributeName.GetHashCode() : 1);
                }
            }
            return result;
        }

        /// <summary>
        /// A registered key counts as changed when the settings stored under its Guid differ from
        /// the given ones, as different settings can share a hash.
        /// </summary>
        static bool IsNotKnownOrWasChanged(int key, Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.LdapConnectionInfo ldapConnectionInfo)
        {
            // Indexing ConnectionEntityMap cannot miss here, because CreateContext adds and
            // removes the two entries together under the lock. Serialising both sides to JSON
            // compares the settings by their serialized content rather than by object identity.
            return !ConnectionMap.TryGetValue(key, out var id)
                || JsonConvert.SerializeObject(ConnectionEntityMap[id]) != JsonConvert.SerializeObject(ldapConnectionInfo.ToEntity());
        }

        /// <summary>
        /// When an operation method calls this, only the lookup runs under the lock and the context
        /// is created outside it, so one slow directory connection does not hold up other callers'
        /// lookups.
        /// </summary>
        static IDirectoryServiceContext GetContext(Guid id)
        {
            Dratavo.DirectoryServices.Model.LdapConnectionInfo connectionInfo;
            lock (ConnectionMap)
            {
                if (!ConnectionEntityMap.TryGetValue(id, out connectionInfo))
                {
                    throw new ArgumentException("Invalid context identifier");
                }
            }
            // Each call returns a new context that the caller must dispose, which every operation
            // here does with using.
            return ContextFactory.CreateContext(connectionInfo);
        }
        #endregion
    }
}
