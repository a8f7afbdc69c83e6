using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.DirectoryServices.Protocols;
using System.Globalization;
using System.Linq;
using System.Security.Principal;
using System.Text;
using Serilog;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Directories;
using Dratavo.Connect.Directories.Models;
using Dratavo.Connect.ManagementServer.DataStructures.Settings.Directories;
using Dratavo.Connect.ManagementServer.Services.Ldap.LdapSearches;

namespace Dratavo.Connect.ManagementServer.Services.Ldap
{
    public class ActiveDirectoryContext : DirectoryServiceContext
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);
        /// <summary>
        /// Shared by every instance. It maps a configured server name to the referral servers found
        /// for it, so the referral search runs once per server as long as it returned something.
        /// </summary>
        private static readonly ConcurrentDictionary<string, ConcurrentDictionary<string, LdapServerInfo>> CrossReferredLdapServerInfosDictionary = new ConcurrentDictionary<string, ConcurrentDictionary<string, LdapServerInfo>>();
        /// <summary>
        /// No byte order mark, and it throws on invalid input instead of substituting replacement
        /// characters, so a malformed string SID fails rather than turning into wrong bytes.
        /// </summary>
        private static readonly UTF8Encoding Utf8EncoderWithErrorDetection = new UTF8Encoding(false, true);
        private readonly DirectoryUserGroupsCache userGroupsCache;

        public ActiveDirectoryContext(LdapConnectionConfiguration connectionInfo, DirectoryUserGroupsCache userGroupsCache) : base(connectionInfo)
        {
            this.userGroupsCache = userGroupsCache;
        }

        /// <summary>
        /// A null user name throws from the first attempt, because the check sits outside its try
        /// block. A failed or null first attempt leads to a retry with the converted name, e.g.
        /// name@dom becomes dom\name. If no conversion applies, null is returned.
        /// </summary>
        public override UserPrincipal Authenticate(string userName, string password)
        {
            var user = TryAuthenticate(userName, password);
            if (user != null)
                return user;
            var convertedUserName = ConvertUpnToDomainFormat(userName);
            if (string.IsNullOrEmpty(convertedUserName))
                return null;
            return TryAuthenticate(convertedUserName, password);
        }

        /// <summary>
        /// Falls back to the converted expression when the first search failed (null) or found
        /// nobody. An expression not in user@domain form gives an empty list, while a failed second
        /// attempt still gives null.
        /// </summary>
        public override List<UserPrincipal> SearchUsers(string expression)
        {
            var users = TrySearchUsers(expression);
            if (users != null && users.Any())
                return users;
            var convertedExpression = ConvertUpnToDomainFormat(expression);
            if (string.IsNullOrEmpty(convertedExpression))
                return new List<UserPrincipal>();
            return TrySearchUsers(convertedExpression);
        }

        /// <summary>
        /// Only the user-name part of the parsed account name is used as the group name. Any error
        /// other than a null expression is logged and returns null, so callers must tell null apart
        /// from an empty list.
        /// </summary>
        public override List<GroupPrincipal> SearchGroups(string expression)
        {
            if (expression == null)
                throw new ArgumentNullException(nameof(expression));

            try
            {
                var userAccountInfo = LdapConnectionUtilities.ParseUserAccountName(expression);
                var connection = GetConnection();

                var ldapGetGroupByNameSearch = new LdapSearchGetGroupByName(this, userAccountInfo.UserName);
                ldapGetGroupByNameSearch.DoSearch(connection);

                return ldapGetGroupByNameSearch.SearchResult;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to search groups by expression {Expression}", expression ?? "");
            }

            return null;
        }

        /// <summary>
        /// Returns the cached list without a directory query unless bypassCache is set. On a miss,
        /// the list is assembled in order: the before hook (Domain Users), the member search on the
        /// default connection, then the after hook. Nulls, such as an unresolved Domain Users
        /// lookup, are dropped before caching. Search errors are not caught here.
        /// </summary>
        public override List<GroupPrincipal> GetPrincipalGroups(PrincipalBase principal, bool bypassCache = false)
        {
            if (principal == null)
                throw new ArgumentNullException(nameof(principal));

            if (!bypassCache && userGroupsCache.TryGet(principal.Sid, out var principalGroupsFromCache))
            {
                return principalGroupsFromCache;
            }

            var groups = new List<GroupPrincipal>();
            BeforeGetPrincipalGroups(principal, groups);
            var ldapGetGroupByPrincipalNameSearch = new LdapSearchGetGroupByPrincipalNameActiveDirectory(this, GetGroupMemberAttributeValue(principal));
            ldapGetGroupByPrincipalNameSearch.DoSearch(DefaultConnection);
            groups.AddRange(ldapGetGroupByPrincipalNameSearch.SearchResult);
            AfterGetPrincipalGroups(principal, groups);

            groups = groups
                .Where(x => x != null)
                .ToList();

            userGroupsCache.Set(principal.Sid, groups);

            return groups;
        }

        /// <summary>
        /// Both SID readers decode the schema's id attribute of the entry into SID string form
        /// through GetSidByAttribute.
        /// </summary>
        internal protected override string GetUserSid(SearchResultEntry entry)
        {
            return GetSidByAttribute(Schema.UserAttributes.IdAttributeName, entry);
        }

        internal protected override string GetGroupSid(SearchResultEntry entry)
        {
            return GetSidByAttribute(Schema.GroupAttributes.IdAttributeName, entry);
        }

        internal struct LdapServerInfo
        {
            public string HostName;
            public string BaseDn;
            public string DomainName;

            public string GetInfo()
            {
                return string.Format(CultureInfo.InvariantCulture,
                    "LdapServer: Name({0}), Base({1}), DomainName({2})", HostName, BaseDn, DomainName);
            }
        }

        /// <summary>
        /// Returns an empty collection when referrals are disabled. Otherwise the base class's
        /// hosts are joined with the upper-cased static referral host names when those are enabled.
        /// Duplicates are removed and DNS zone partitions are dropped. The zone check is
        /// case-sensitive, so base names match only if already upper case.
        /// </summary>
        internal protected override Collection<string> LoadReferringHostsFromSearchResponse(SearchResponse response)
        {
            var collection = new Collection<string>();

            if (ConnectionInfo.FollowReferrals == false)
                return collection;

            var names = base.LoadReferringHostsFromSearchResponse(response).ToList();

            if (ConnectionInfo.FollowStaticReferrals)
            {
                var staticReferrals = GetReferredServersForDefaultConnection().Select(x => x.Value.HostName.ToUpperInvariant());
                names.AddRange(staticReferrals);
            }

            foreach (var name in names.Distinct())
            {
                if (name.Contains("FORESTDNSZONES") || name.Contains("DOMAINDNSZONES"))
                {
                    continue;
                }

                collection.Add(name);
            }

            return collection;
        }

        /// <summary>
        /// Adds the Domain Users group for user principals in an account domain, because the member
        /// search does not return a user's primary group. Non-user principals and SIDs without an
        /// account domain part are left alone.
        /// </summary>
        protected override void BeforeGetPrincipalGroups(PrincipalBase principal, List<GroupPrincipal> groups)
        {
            var isUserPrincipal = principal is UserPrincipal;
            if (!isUserPrincipal)
            {
                return;
            }

            var accountSid = new SecurityIdentifier(principal.Sid);
            var domain = accountSid.AccountDomainSid;

            var isDomain = domain != null;
            if (!isDomain)
            {
                return;
            }

            var domainUsersGroupSid = new SecurityIdentifier(WellKnownSidType.AccountDomainUsersSid, domain);

            // try to find "Domain Users" in group
            if (principal.PrimaryGroupId.IsNullOrEmpty())
            {
                var domainUsers = GetGroupBySid(domainUsersGroupSid.Value);
                groups.Add(domainUsers);
            }
            else // try to find in groups by PGID
            {
                // The primary group id is a relative id, so appending it to the domain SID gives
                // the full group SID. For example, S-1-5-21-X-Y-Z with id 513 gives
                // S-1-5-21-X-Y-Z-513, which equals Domain Users. Any other primary group adds
                // nothing here.
                var primaryGroupSid = new SecurityIdentifier(domain.Value + "-" + principal.PrimaryGroupId);
                var isDomainUsers = primaryGroupSid == domainUsersGroupSid;

                if (isDomainUsers) // it won't be there so we fetch it now
                {
                    var domainUsers = GetGroupBySid(primaryGroupSid.Value);
                    groups.Add(domainUsers);
                }
            }
        }

        /// <summary>
        /// Returns an empty string, not null, when the input has no '@' or more than one, since
        /// Split must yield exactly two parts. For example, a@b@c is not converted.
        /// </summary>
        private static string ConvertUpnToDomainFormat(string userName)
        {
            if (userName.Contains("@"))
            {
                var nameParts = userName.Split('@');
                if (nameParts.Length == 2)
                {
                    var domain = nameParts[1];
                    userName = nameParts[0];
                    return domain + @"\" + userName;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// A value that arrives as a string is turned back into UTF-8 bytes. Both paths then share
        /// the length check and the SID parsing.
        /// </summary>
        private string GetSidByAttribute(string attribute, SearchResultEntry entry)
        {
            var value = entry.GetFirstValue(attribute);

            byte[] sidBytes;

            if (value is string sidString)
            {
                sidBytes = ConvertToByteArray(Utf8EncoderWithErrorDetection.GetBytes(sidString));
            }
            else
            {
                sidBytes = ConvertToByteArray(value);
            }

            return Convert.ToString(new SecurityIdentifier(sidBytes, 0));
        }

        private byte[] ConvertToByteArray(object value)
        {
            var sidBytes = (byte[])value; // object is Byte[]
            // Byte 1 of a binary SID holds the sub-authority count, so 5 sub-authorities need 8 +
            // 4 * 5 = 28 bytes. A value that is not a byte array fails the cast.
            var expectedByteArrayLength = 8 + 4 * sidBytes[1]; // 8 byte prefix + 4 * SubAuthorityCount

            var isCorrectSid = sidBytes.Length >= expectedByteArrayLength; // LDAP may respond with more then 8 bytes

            // A shorter array is padded with zero bytes up to the expected length so
            // SecurityIdentifier can read the whole structure. Longer arrays pass through
            // unchanged.
            if (isCorrectSid == false)
            {
                Array.Resize(ref sidBytes, expectedByteArrayLength);
            }

            return sidBytes;
        }

        /// <summary>
        /// Only non-empty results are cached, so a server that reports no referral servers is
        /// searched again on every call.
        /// </summary>
        private ConcurrentDictionary<string, LdapServerInfo> GetReferredServersForDefaultConnection()
        {
            if (CrossReferredLdapServerInfosDictionary.TryGetValue(ConnectionInfo.Server, out var referredServers))
            {
                return referredServers;
            }

            var search = new LdapSearchGetReferralHostInfo(this, string.Empty);
            search.DoSearch(DefaultConnection);

            if (search.SearchResult.Any())
            {
                CrossReferredLdapServerInfosDictionary.AddOrUpdate(ConnectionInfo.Server, search.SearchResult, (_, _) => search.SearchResult);
            }

            return search.SearchResult;
        }

        /// <summary>
        /// A null expression reaches the caller as ArgumentNullException. Every other failure is
        /// logged and returns null, which SearchUsers treats like an empty result.
        /// </summary>
        private List<UserPrincipal> TrySearchUsers(string expression)
        {
            if (expression == null)
                throw new ArgumentNullException(nameof(expression));

            try
            {
                var userAccountInfo = LdapConnectionUtilities.ParseUserAccountName(expression);

                var connection = GetConnection();

                return SearchUsersByGivenConnection(userAccountInfo.UserName, connection);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to search users by expression {Expression}", expression ?? "");
            }

            return null;
        }

        /// <summary>
        /// Delegates to the base class's Authenticate overload that takes a connection. Any failure
        /// other than a null name is logged and returns null, which lets the caller try the
        /// converted name.
        /// </summary>
        private UserPrincipal TryAuthenticate(string userName, string password)
        {
            if (userName == null)
                throw new ArgumentNullException(nameof(userName));

            try
            {
                var connection = GetConnection();

                return Authenticate(userName, password, connection);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to Authenticate user {UserName}", userName ?? "");
            }

            return null;
        }

        private LdapConnection GetConnection()
        {
            return DefaultConnection;
        }
    }
}
