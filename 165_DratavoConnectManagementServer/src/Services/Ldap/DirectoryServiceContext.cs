/*
 * Abstract base for LDAP directory contexts. The constructor builds the schema from the configured
 * attributes, opens and binds a default connection, and checks any configured root container
 * against the directory; if the directory cannot confirm it, construction fails. Each public
 * lookup creates an LdapSearches search object, passing this context so the search can call back
 * into the protected internal helpers for SIDs, GUIDs, expiry, referral hosts and the root
 * container. It then runs the search on the default connection and returns its result. Group
 * membership is collected by a recursive walk framed by two virtual hooks. Two static dictionaries
 * keyed by upper-cased host name cache the default naming context and resolved root containers for
 * every instance in the process.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Net;
using System.DirectoryServices.Protocols;
using Dratavo.Connect.Directories;
using Dratavo.Connect.ManagementServer.DataStructures.Settings.Directories;
using Dratavo.Connect.Directories.Models;
using Dratavo.Connect.Directories.Schema;
using Dratavo.Utilities;
using Serilog;

namespace Dratavo.Connect.ManagementServer.Services.Ldap
{
    [SuppressMessage("ReSharper", "UnusedParameter.Global")]
    public abstract class DirectoryServiceContext : IDirectoryServiceContext
    {
        #region - Fields - 

        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType!);

        /// <summary>
        /// Compares groups by Sid alone, so two GroupPrincipal objects with the same SID count as
        /// one group in the recursive walk's Except.
        /// </summary>
        private static readonly IEqualityComparer<GroupPrincipal> GroupPrincipalComparer = new KeyedEqualityComparer<GroupPrincipal, string>(obj => obj.Sid);

        /// <summary>
        /// Shared by all contexts and threads, keyed by upper-cased host name; nothing here removes
        /// entries, so a host's value is looked up once per process.
        /// </summary>
        private static readonly ConcurrentDictionary<string, string> DefaultNamingDictionary = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Keyed by upper-cased host name followed by the upper-cased given container, e.g. host
        /// dc1 with container ou=staff gives "DC1OU=STAFF"; with no container the key is just
        /// "DC1".
        /// </summary>
        private static readonly ConcurrentDictionary<string, string> CachedRootContainerDictionary = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Null when the configuration has no root container; otherwise it holds the value the
        /// directory returned while verifying it, not necessarily the configured text.
        /// </summary>
        protected internal readonly string RootContainer;
        protected internal readonly LdapConnectionConfiguration ConnectionInfo;
        private readonly LdapConnection _defaultConnection;
        #endregion

        #region - Constructors -

        /// <summary>
        /// Leaves ConnectionInfo, Schema, RootContainer and the default connection at their
        /// defaults.
        /// </summary>
        protected DirectoryServiceContext()
        {
        }

        internal DirectoryServiceContext(LdapConnectionConfiguration connectionInfo)
        {
            ConnectionInfo = connectionInfo ?? throw new ArgumentNullException(nameof(connectionInfo));

            // Order matters: the default connection must exist before VerifyRootContainer, which
            // searches over it.
            Schema = SchemaObjectBuilder.Build(connectionInfo.LdapConfigurationAttributes);

            _defaultConnection = CreateLdapConnection(connectionInfo);

            if (!string.IsNullOrEmpty(ConnectionInfo.RootContainer))
            {
                // VerifyRootContainer throws DirectoryServiceException when the directory does not
                // return the container, so construction fails instead of producing a context with
                // an unverified container.
                RootContainer = VerifyRootContainer(ConnectionInfo.RootContainer);
            }
        }

        #endregion

        #region - Service Implementation -

        /// <exception cref="DirectoryServiceException"></exception>
        public virtual UserPrincipal GetUserBySid(string sid)
        {
            if (sid == null)
            {
                throw new ArgumentNullException(nameof(sid));
            }

            var search = new LdapSearches.LdapSearchGetUserBySid(this, sid);
            search.DoSearch(_defaultConnection);

            var result = search.SearchResult;

            // NOTE: It is highly unlikely to happen.
            if (result.Count > 1)
            {
                Log.Warning("Found multiple LDAP users with sid = {Sid}. Selecting the first one", sid);
            }

            // FirstOrDefault returns null when no user matched; with several matches the first one
            // wins after the warning.
            return result.FirstOrDefault();
        }

        /// <exception cref="DirectoryServiceException"></exception>
        /// <exception cref="ServiceSecurityException"></exception>
        public virtual List<UserPrincipal> SearchUsers(string expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            // Goes through the connection-taking helper, so subclasses can run the same name
            // search on a different connection.
            return SearchUsersByGivenConnection(expression, _defaultConnection);
        }

        /// <exception cref="DirectoryServiceException"></exception>
        public virtual List<UserPrincipal> SearchUsersByGroupSid(string sid)
        {
            if (sid == null)
            {
                throw new ArgumentNullException(nameof(sid));
            }

            var search = new LdapSearches.LdapSearchGetGroupUsers(this, sid);
            search.DoSearch(_defaultConnection);
            
            return search.SearchResult;
        }

        /// <exception cref="DirectoryServiceException"></exception>
        public virtual GroupPrincipal GetGroupBySid(string sid)
        {
            if (sid == null)
            {
                throw new ArgumentNullException(nameof(sid));
            }
            
            var search = new LdapSearches.LdapSearchGetGroupBySid(this, sid);
            search.DoSearch(_defaultConnection);
            var result = search.SearchResult;

            // NOTE: It is highly unlikely to happen.
            if (result.Count > 1)
            {
                Log.Warning("Found multiple LDAP groups with sid = {Sid}. Selecting the first one", sid);
            }

            return result.FirstOrDefault();
        }

        /// <exception cref="DirectoryServiceException">When an error occurs in directory service level.</exception>
        public virtual List<GroupPrincipal> GetPrincipalGroups(PrincipalBase principal, bool bypassCache = false)
        {
            if (principal == null)
            {
                throw new ArgumentNullException(nameof(principal));
            }

            var groups = new List<GroupPrincipal>();

            // The hook may pre-seed groups. Seeded groups are excluded by the Except in the
            // recursion, so the walk does not climb from them unless another path reaches their
            // parents.
            BeforeGetPrincipalGroups(principal, groups);

            // Searches with the value from GetGroupMemberAttributeValue, which is the principal's
            // distinguished name unless a subclass overrides it.
            var search = new LdapSearches.LdapSearchGetGroupByPrincipalName(this, GetGroupMemberAttributeValue(principal));
            search.DoSearch(_defaultConnection);

            // Direct groups go into the list before recursing, so the recursion's Except treats
            // them as already seen and never adds them a second time through nesting.
            groups.AddRange(search.SearchResult);

            foreach (var group in search.SearchResult)
            {
                // Example: user in A, A in B, B in A. The list starts [A]; recursing from A finds
                // B, which is new, so it is added and walked; B finds A, already present, so the
                // walk stops with [A, B].
                GetPrincipalGroupsRecursive(_defaultConnection, group, groups);
            }

            AfterGetPrincipalGroups(principal, groups);

            // Nulls are filtered only at the end, after both hooks ran, and a new list is returned
            // rather than the working one.
            return groups.Where(g => g != null).ToList();
        }

        /// <exception cref="DirectoryServiceException"></exception>
        /// <exception cref="DirectoryServiceSecurityException"></exception>
        public virtual List<GroupPrincipal> SearchGroups(string expression)
        {
            if (string.IsNullOrEmpty(expression))
            {
                // Returns null rather than an empty list for a null or empty expression, unlike
                // SearchUsers, which throws on null.
                return null;
            }

            var search = new LdapSearches.LdapSearchGetGroupByName(this, expression);
            search.DoSearch(_defaultConnection);

            return search.SearchResult;
        }

        /// <exception cref="DirectoryServiceException"></exception>
        public virtual UserPrincipal Authenticate(string userName, string password)
        {
            if (userName == null)
            {
                throw new ArgumentNullException(nameof(userName));
            }

            // Use the same default connection to perform authentication.
            return Authenticate(userName, password, _defaultConnection);
        }

        #endregion

        /// <summary>
        /// Empty by default; subclasses may add groups to the list before the directory search.
        /// </summary>
        protected virtual void BeforeGetPrincipalGroups(PrincipalBase principal, List<GroupPrincipal> groups)
        {
        }

        /// <summary>
        /// Empty by default; runs on the full list, including nulls, before filtering.
        /// </summary>
        protected virtual void AfterGetPrincipalGroups(PrincipalBase principal, List<GroupPrincipal> groups)
        {
        }

        /// <summary>
        /// The value groups are matched on during both the direct search and each recursive step.
        /// </summary>
        protected virtual string GetGroupMemberAttributeValue(PrincipalBase principal)
        {
            return principal.DistinguishedName;
        }

        /// <summary>
        /// Protected overload so subclasses can authenticate on a connection other than the default
        /// one; the search object receives the password and performs the check.
        /// </summary>
        protected virtual UserPrincipal Authenticate(string userName, string password, LdapConnection connection)
        {
            if (connection == null) throw new ArgumentNullException(nameof(connection));

            var search = new LdapSearches.LdapSearchGetAuthenticUser(this, userName, password);
            search.DoSearch(connection);

            var result = search.SearchResult;

            // A null result is logged and returned as null, which is how a failed authentication
            // reaches callers.
            if (result == null)
            {
                Log.Error("Failed to authenticate user {UserName}", userName);
                return null;
            }

            return result;
        }

        /// <summary>
        /// The userName parameter receives SearchUsers' expression unchanged and is passed to the
        /// user-name search.
        /// </summary>
        protected List<UserPrincipal> SearchUsersByGivenConnection(string userName, LdapConnection connection)
        {
            if (userName == null)
            {
                throw new ArgumentNullException(nameof(userName));
            }

            var search = new LdapSearches.LdapSearchGetUserByName(this, userName);
            search.DoSearch(connection);

            return search.SearchResult;
        }

        /// <exception cref="DirectoryServiceException"></exception>
        protected void GetPrincipalGroupsRecursive(LdapConnection currentLdapConnection, PrincipalBase group, List<GroupPrincipal> result)
        {
            if (result == null)
            {
                throw new ArgumentNullException(nameof(result));
            }

            // Optimization reason: Some organisations have groups with millions of members.
            // Directory Services will historically take several minutes to transmit the memberof for such groups
            // Reference: http://msdn.microsoft.com/en-us/library/ms808520.aspx#efficientlyretrievingmembers_topic2
            var search = new LdapSearches.LdapSearchGetGroupByPrincipalName(this, GetGroupMemberAttributeValue(group));
            search.DoSearch(currentLdapConnection);

            var managedGroupList = search.SearchResult;

            // Only groups not yet in the result are added and walked, which ends cycles. ToList
            // takes a snapshot before the loop adds to the result list that Except compares
            // against.
            foreach (var managedGroup in managedGroupList.Except(result, GroupPrincipalComparer).ToList())
            {
                result.Add(managedGroup);
                GetPrincipalGroupsRecursive(currentLdapConnection, managedGroup, result);
            }
        }

        /// <summary>
        /// Disposes only the default connection; connections passed into the other methods remain
        /// the caller's to dispose.
        /// </summary>
        public virtual void Dispose()
        {
            _defaultConnection?.Dispose();
        }

        #region - Virtual Implementation -

        /// <summary>
        /// Returns null for a null user and omits the domain when it is empty. Since GetDomainName
        /// here always returns empty, the two-argument form is used unless a subclass overrides it.
        /// </summary>
        protected internal virtual NetworkCredential CreateNetworkCredentialForAuthentication(UserPrincipal user, string password, string domainName)
        {
            if (user == null)
            {
                return null;
            }

            if (string.IsNullOrEmpty(domainName))
            {
                return new NetworkCredential(user.AccountName, password);
            }

            return new NetworkCredential(user.AccountName, password, domainName);
        }

        protected internal virtual string GetUserSid(SearchResultEntry entry)
        {
            // Returns the first value of the schema's user id attribute, or null if it is absent;
            // the cast throws InvalidCastException if the stored value is not a string.
            return (string)entry.GetFirstValue(Schema.UserAttributes.IdAttributeName);
        }

        protected internal virtual string GetUserGuid(SearchResultEntry entry)
        {
            // Formats with Guid's default "D" pattern, so a missing or unreadable value yields the
            // all-zero GUID text.
            return GetObjectGuid(entry).ToString();
        }

        /// <summary>
        /// For the vendors other than Microsoft <see href="https://msdn.microsoft.com/en-us/library/system.guid(v=vs.110).aspx">System.Guid Constructor (Byte[]), Microsoft, 04/17/2018</see>
        /// </summary>
        protected internal Guid GetObjectGuid(SearchResultEntry entry)
        {
            // Reads the attribute named by the schema's user GUID attribute name.
            var array = entry.GetFirstValue(Schema.UserAttributes.GuidAttributeName);

            if (array == null) return Guid.Empty;
            try
            {
                // Matches on the runtime type name, so only an exact string or byte array is
                // converted; any other type gives Guid.Empty.
                switch (array.GetType().Name)
                {
                    case "String":
                        return new Guid(array.ToString() ?? string.Empty);
                    case "Byte[]":
                        // The byte array must be exactly 16 bytes; any other length makes the
                        // constructor throw, which the catch turns into Guid.Empty.
                        return new Guid((byte[])array);
                }
                return Guid.Empty;
            }
            catch (Exception e)
            {
                // Parse or length failures are logged and mapped to Guid.Empty rather than
                // propagated.
                Log.Error(e, "Failed to get object guid");
                return Guid.Empty;
            }
        }

        protected internal virtual string GetGroupSid(SearchResultEntry entry)
        {
            // Same pattern as GetUserSid, but reads the schema's group id attribute.
            return (string)entry.GetFirstValue(Schema.GroupAttributes.IdAttributeName);
        }

        protected internal virtual string GetGroupGuid(SearchResultEntry entry)
        {
            return GetObjectGuid(entry).ToString();
        }

        protected internal virtual DateTime? GetExpiryDate(SearchResultEntry entry)
        {
            // Reads the schema's password-last-set attribute; a missing attribute gives null.
            var array = entry.GetFirstValue(Schema.UserAttributes.PasswordLastSetTimeAttributeName);

            if (array == null) return null;

            try
            {
                // Accepts a numeric string or number. Non-numeric text or a negative value throws
                // inside the try and is logged as null.
                var timeData = Convert.ToUInt64(array, System.Globalization.CultureInfo.InvariantCulture);

                // A stored value of long.MaxValue is treated as no date at all.
                if (timeData == long.MaxValue)
                {
                    return null;
                }

                // Read as FILETIME, 100-nanosecond ticks since the FILETIME epoch in UTC; for
                // example, 864000000000 is one day after that epoch.
                return DateTime.FromFileTimeUtc((long)timeData);
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to get expiry date");
                return null;
            }
        }

        /// <summary>
        /// Always returns an empty string, so CreateNetworkCredentialForAuthentication builds
        /// credentials without a domain unless overridden.
        /// </summary>
        protected internal virtual string GetDomainName(LdapConnection currentLdapConnection, string userPrincipalName)
        {
            // Given that the service is no longer relying on the Account name, this behavior was REMOVED in favor of using
            // UserPrincipal (Email format) as the submit method to send MNS login request
            return string.Empty;
        }

        protected internal virtual Collection<string> LoadReferringHostsFromSearchResponse(SearchResponse response)
        {
            var hosts = new Collection<string>();

            // With referral following off, this returns an empty collection even when the response
            // carries referrals.
            if (!ConnectionInfo.FollowReferrals)
            {
                return hosts;
            }

            if (response != null)
            {
                if (response.Referral != null)
                {
                    // Each referral URI contributes one host.
                    foreach (var reference in response.Referral)
                    {
                        AddReferringHost(reference, hosts);
                    }
                }

                if (response.References != null)
                {
                    // ReSharper disable once LoopCanBeConvertedToQuery
                    foreach (SearchResultReference reference in response.References)
                    {
                        // Only the first URI of each search reference is used; duplicate hosts are
                        // not removed.
                        AddReferringHost(reference.Reference[0], hosts);
                    }
                }
            }

            return hosts;
        }

        /// <summary>
        /// Constructs the connection and then binds it with the protocol version set; the caller
        /// owns and must dispose the returned connection.
        /// </summary>
        protected internal LdapConnection CreateLdapConnection(LdapConnectionConfiguration ldapConnectionView)
        {
            var ldapConnection = LdapConnectionUtilities.Construct(ldapConnectionView);

            LdapConnectionUtilities.BindSetProtocolVersion(ldapConnection);

            return ldapConnection;
        }

        #endregion

        /// <exception cref="ArgumentNullException">When <code>currentConnection</code> is null.</exception>
        protected internal string GetDefaultNaming(LdapConnection currentConnection)
        {
            if (currentConnection == null)
            {
                throw new ArgumentNullException(nameof(currentConnection));
            }

            // Upper-casing the host means "dc1" and "DC1" share one cache entry.
            var host = currentConnection.SessionOptions.HostName.ToUpperInvariant();

            if (DefaultNamingDictionary.ContainsKey(host))
            {
                return DefaultNamingDictionary[host];
            }

            var response = new LdapSearches.LdapSearchGetRootDse(this, Schema.RootDseAttributes.DefaultNamingContextAttributeName);
            response.DoSearch(currentConnection);

            var searchResult = response.SearchResult;

            // Only non-empty results are cached, so a failed lookup is retried on the next call.
            if (searchResult != null && searchResult.Any())
            {
                DefaultNamingDictionary.AddOrUpdate(host, searchResult, (key, oldValue) => searchResult);
            }

            return searchResult;
        }

        protected internal string GetRootContainer(LdapConnection currentConnection, string givenContainer)
        {
            if (currentConnection == null)
            {
                throw new ArgumentNullException(nameof(currentConnection));
            }

            var host = currentConnection.SessionOptions.HostName.ToUpperInvariant() +
                    (string.IsNullOrEmpty(givenContainer) ? string.Empty : givenContainer.ToUpperInvariant());

            if (CachedRootContainerDictionary.ContainsKey(host))
            {
                return CachedRootContainerDictionary[host];
            }

            // A container the directory confirms takes precedence. If there is none, or it is not
            // found, the default naming context is used and cached under the same key.
            if (!string.IsNullOrEmpty(givenContainer))
            {
                var response = new LdapSearches.LdapSearchGetRootContainer(this, givenContainer);
                response.DoSearch(currentConnection);

                // Found
                if (!string.IsNullOrEmpty(response.SearchResult))
                {
                    CachedRootContainerDictionary.AddOrUpdate(host, response.SearchResult, (key, oldValue) => response.SearchResult);
                    return response.SearchResult;
                }
            }

            var rootContainer = GetDefaultNaming(currentConnection);

            if (!string.IsNullOrEmpty(rootContainer))
            {
                CachedRootContainerDictionary.AddOrUpdate(host, rootContainer, (key, oldValue) => rootContainer);
            }

            return rootContainer;
        }

        /// <summary>
        /// Built once in the constructor; virtual so a subclass can supply its own schema.
        /// </summary>
        public virtual Schema Schema { get; }

        /// <summary>
        /// Exposes the default connection to the search helpers and subclasses without transferring
        /// ownership.
        /// </summary>
        protected internal LdapConnection DefaultConnection => _defaultConnection;

        #region - private Implementation -

        private static void AddReferringHost(Uri uri, Collection<string> hosts)
        {
            // Keeps only the upper-cased host part of the URI, dropping scheme, port and path.
            var uriHost = uri.Host.ToUpperInvariant();
            hosts.Add(uriHost);
        }

        private string VerifyRootContainer(string givenContainer)
        {
            // The constructor skips only null or empty containers, so whitespace-only text reaches
            // here and yields an empty root container.
            if (string.IsNullOrWhiteSpace(givenContainer))
            {
                return string.Empty;
            }

            var search = new LdapSearches.LdapSearchGetRootContainer(this, givenContainer);

            search.DoSearch(DefaultConnection);

            if (string.IsNullOrEmpty(search.SearchResult))
            {
                // The message includes the connection host and the given container, to identify
                // which configuration failed.
                throw new DirectoryServiceException($"Unable to Verify Root Container: Connection({DefaultConnection.SessionOptions.HostName}),Root Container({givenContainer})");
            }

            return search.SearchResult;
        }

        #endregion
    }
}
