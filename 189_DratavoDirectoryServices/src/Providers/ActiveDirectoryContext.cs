using System.Collections;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.DirectoryServices.Protocols;
using System.Runtime.Caching;
using System.Security;
using System.Security.Principal;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dratavo.DirectoryServices.LdapSearches;
using Dratavo.DirectoryServices.Model;
using Dratavo.DirectoryServices.Model.Schemas;
using Dratavo.Identity.DirectoryService.LDAP.Search;
using Dratavo.Utilities.Extensions;

namespace Dratavo.DirectoryServices.Providers;

public class ActiveDirectoryContext : DirectoryServiceContext
{
    private const string CacheName = "ActiveDirectoryContextUserGroupCache";
    /// <summary>
    /// Referred server details per configured server (ConnectionInfo.Server). FindHostByAccountInfo
    /// looks up each inner map by upper-cased domain name. The map is static, so every instance
    /// using the same server reuses the first non-empty lookup.
    /// </summary>
    private static readonly ConcurrentDictionary<string, ConcurrentDictionary<string, LdapServerInfo>>
        CrossReferredLdapServerInfosDictionary = new ConcurrentDictionary<string, ConcurrentDictionary<string, LdapServerInfo>>();

    /// <summary>
    /// Process-wide cache of group SID lists keyed by user SID, shared by all instances; reads and
    /// writes lock on the cache object itself.
    /// </summary>
    private static readonly MemoryCache UserGroupSidsCache = new MemoryCache(CacheName);
    private readonly CacheItemPolicy _cacheItemPolicy;
    /// <summary>
    /// Uses the bitwise-AND matching rule on userAccountControl, so it matches accounts with the
    /// value-2 flag set; GetDisabledUsersSids sends it to the default connection.
    /// </summary>
    private readonly string _disabledUserFilter = "(userAccountControl:1.2.840.113556.1.4.803:=2)";

    public ActiveDirectoryContext(LdapConnectionInfo connectionInfo, ILogger trace, ILdapTimeoutSettings connectionSettings)
        : base(connectionInfo, trace, connectionSettings)
    {
        // A zero timeout leaves _cacheItemPolicy null, which turns the group SID cache off in
        // GetPrincipalGroupsSids. Any other value gives entries a sliding expiry, so each read
        // extends their life.
        if (connectionSettings.UserGroupSidsCacheTimeout != TimeSpan.FromSeconds(0))
        {
            _cacheItemPolicy = new CacheItemPolicy
            { SlidingExpiration = connectionSettings.UserGroupSidsCacheTimeout };
        }
    }

    public override Schema GetDefaultSchema()
    {
        return CreateDefaultSchema();
    }

    /// <summary>
    ///     <para>This method will assume that the username is the </para>
    ///     <para>- domain format:  domain\username.</para>
    ///     <para>- Upn format: username@domain</para>
    ///     <para>The username in domain format contains its domain name, </para>
    ///     <para>it will try to connect the domain which the server config file contained.</para>
    ///     <a cref="DirectoryServiceContext.ParserUserAccountName(string)" />
    /// </summary>
    public override UserPrincipal Authenticate(string userName, string password)
    {
        // TryAuthenticate returns null both for rejected credentials and for errors it logs and
        // swallows, and either case leads to the single retry below.
        UserPrincipal result = TryAuthenticate(userName, password);
        if (result == null)
        {
            string userNamedomainFormat = ConvertUpnToDomainFormat(userName);
            if (string.IsNullOrEmpty(userNamedomainFormat))
            {
                return null;
            }

            result = TryAuthenticate(userNamedomainFormat, password);
        }

        return result;
    }

    /// <summary>
    ///     <para>This method will assume that the username is the </para>
    ///     <para>- domain format:  domain\username.</para>
    ///     <para>- Upn format: username@domain</para>
    ///     <para>The username in domain format contains its domain name, </para>
    ///     <para>it will try to connect the domain which the server config file contained.</para>
    ///     <a cref="DirectoryServiceContext.ParserUserAccountName(string)" />
    /// </summary>
    public override PrincipalAttributeCollection AuthenticateSsoUser(string userName, string password)
    {
        PrincipalAttributeCollection result = TrySsoAuthenticate(userName, password);
        if (result == null)
        {
            string userNamedomainFormat = ConvertUpnToDomainFormat(userName);
            if (string.IsNullOrEmpty(userNamedomainFormat))
            {
                return null;
            }

            result = TrySsoAuthenticate(userNamedomainFormat, password);
        }

        return result;
    }

    public override UserPrincipal GetUser(string userName)
    {
        // SearchUsers returns an empty list rather than null when nothing is found or a search
        // fails. An empty result therefore reaches SingleOrDefault and yields null.
        List<UserPrincipal> queryResult = SearchUsers(userName);
        if (queryResult == null)
        {
            return null;
        }

        if (queryResult.Count > 1)
        {
            UserAccountInfo inputUserAccountInfo = ParserUserAccountName(userName);
            if (inputUserAccountInfo.AccountType == EUserAccountType.Domain)
            {
                UserPrincipal targetUser = queryResult.FirstOrDefault(
                    user => string.Compare(user.DomainName, inputUserAccountInfo.DomainName,
                        StringComparison.OrdinalIgnoreCase) == 0);
                if (targetUser != null)
                {
                    return targetUser;
                }
            }

            throw new SecurityException(
                $"The user {userName} found in multiple domain.. Please specify domain use format domain\\username.");
        }

        // At most one match remains here, so SingleOrDefault returns that user or null.
        UserPrincipal result = queryResult.SingleOrDefault();

        return result;
    }

    public override List<UserPrincipal> SearchUsers(string expression)
    {
        List<UserPrincipal> searchResult = TrySearchUsers(expression);
        if (!searchResult.Any())
        {
            var userNamedomainFormat = ConvertUpnToDomainFormat(expression);
            if (string.IsNullOrEmpty(userNamedomainFormat))
            {
                return new List<UserPrincipal>();
            }

            searchResult = TrySearchUsers(userNamedomainFormat);
        }

        return searchResult;
    }

    public override List<UserPrincipal> GetGroupUsers(string groupSid)
    {
        // Group members are always read on the default connection, without referral routing.
        var search = new LdapSearchGetGroupUsers(this, groupSid);
        search.DoSearch(DefaultConnection);
        var res = new List<UserPrincipal>();
        foreach (UserPrincipal user in search.SearchResult)
        {
            res.Add(user);
        }

        return res;
    }

    public override List<UserPrincipal> SearchUsersByDN(string distinguishedName)
    {
        // The parsed name only chooses the connection; the search itself uses the full DN. Unlike
        // TrySearchUsers, any failure here returns null rather than an empty list.
        if (string.IsNullOrEmpty(distinguishedName))
        {
            throw new ArgumentNullException(nameof(distinguishedName));
        }

        List<UserPrincipal> users;
        LdapConnection currentLdapConnection = null;

        try
        {
            UserAccountInfo inputUserAccountInfo = ParserUserAccountName(distinguishedName);
            currentLdapConnection = GetConnectionByAccountInfo(inputUserAccountInfo);
            users = SearchUsersByDNAndGivenConnection(distinguishedName, currentLdapConnection);
        }
        catch (Exception ex)
        {
            Trace.LogError(
                $"Exception: {ex.GetType().Name}, Message: {ex.Message}:");

            return null;
        }
        finally
        {
            ReleaseConnection(currentLdapConnection);
        }

        return users;
    }

    public override List<GroupPrincipal> SearchGroups(string expression)
    {
        if (expression == null)
        {
            throw new ArgumentNullException(nameof(expression));
        }

        List<GroupPrincipal> ret;
        LdapConnection currentLdapConnection = null;
        try
        {
            // The domain part of the input only routes the search; the group filter receives just
            // the parsed UserName part.
            UserAccountInfo inputUserAccountInfo = ParserUserAccountName(expression);
            currentLdapConnection = GetConnectionByAccountInfo(inputUserAccountInfo);
            var search = new LdapSearchGetGroupByName(this, inputUserAccountInfo.UserName);

            search.DoSearch(currentLdapConnection);
            ret = search.SearchResult;
        }
        catch (Exception ex)
        {
            Trace.LogError($"Exception: {ex}");
            return null;
        }
        finally
        {
            ReleaseConnection(currentLdapConnection);
        }

        return ret;
    }

    public override List<GroupPrincipal> GetPrincipalGroups(PrincipalBase principal, bool requiredNestedGroups = true)
    {
        if (principal == null)
        {
            throw new ArgumentNullException(nameof(principal));
        }

        var result = new List<GroupPrincipal>();
        // The hooks run around the attribute-based search. BeforeGetPrincipalGroups may add the
        // user's Domain Users primary group, and AfterGetPrincipalGroups may adjust the list. Null
        // entries from any step are dropped before returning.
        BeforeGetPrincipalGroups(principal, result);
        var search =
            new LdapSearchGetGroupByPrincipalNameActiveDirectory(this, GetGroupMemberAttributeValue(principal));
        search.DoSearch(DefaultConnection);
        result.AddRange(search.SearchResult);
        AfterGetPrincipalGroups(principal, result);

        return result.Where(g => g != null)
            .ToList();
    }

    public override List<string> GetPrincipalGroupsSids(PrincipalBase principal)
    {
        var result = new List<string>();
        // Only users get group SIDs; any other principal gets an empty list and nothing is cached.
        var user = principal as UserPrincipal;

        if (user == null)
        {
            return result;
        }

        if (_cacheItemPolicy != null)
        {
            // A cache miss leaves result null, which the LDAP answer below replaces.
            lock (UserGroupSidsCache)
            {
                result = UserGroupSidsCache[principal.Sid] as List<string>;
            }

            if (result != null)
            {
                Trace.LogInformation("Reading user group sids from cache");

                return result;
            }
        }

        Trace.LogInformation("Query LDAP to get user group sids");

        // When static referrals are on, the tokenGroups search goes to the user's own domain
        // controller. The connection is released even if the search throws, and the exception then
        // reaches the caller.
        UserAccountInfo inputUserAccountInfo = ParserUserPrincipal(user);
        LdapConnection connection = GetConnectionByAccountInfo(inputUserAccountInfo);

        var search = new LdapSearchGetUserPrincipalTokenGroups(this, user.DistinguishedName);

        try
        {
            search.DoSearch(connection);
        }
        finally
        {
            ReleaseConnection(connection);
        }

        if (search.SearchResult != null)
        {
            // Each token is a binary SID, converted here to its S-1-... string form.
            result = search.SearchResult.Select(token =>
                {
                    var sid = new SecurityIdentifier((byte[])token, 0);
                    return sid.ToString();
                })
                .ToList();
        }

        if (result != null && _cacheItemPolicy != null)
        {
            lock (UserGroupSidsCache)
            {
                // The fresh list is stored under the user's SID. An empty list is cached as well,
                // so a user with no groups is not queried again until the sliding expiry lapses.
                UserGroupSidsCache.Set(principal.Sid, result, _cacheItemPolicy);
            }

            Trace.LogInformation("Storing user group sids into cache");
        }

        return result;
    }

    internal static Schema CreateDefaultSchema()
    {
        // "({0}={1})" is an attribute=value filter template. In this template and the ones below,
        // {0} and higher are format slots for attribute names or search text.
        var commonAttributes = new GeneralAttributes("objectClass", "user", "group",
            "({0}={1})");
        var rootExtension = new RootDseAttributes("defaultNamingContext");
        // Users are identified by objectSid and found by sAMAccountName or userPrincipalName. The
        // mail lookup template accepts only person objects and drops disabled accounts with the
        // same userAccountControl rule as _disabledUserFilter.
        var userExtension = new UserAttributes(
            "objectSid",
            "cn",
            "sAMAccountName",
            "mail",
            "(&(objectClass=user)(|(sAMAccountName={0})(userPrincipalName={0})))",
            "(&(objectClass=user)(|(sAMAccountName={0}*)(cn={0}*)(userPrincipalName={0}*)))",
            "userPrincipalName",
            "pwdLastSet",
            "givenName",
            "middleName",
            "sn",
            "telephoneNumber",
            "(&(objectClass=user)(objectCategory=person)(!(userAccountControl:1.2.840.113556.1.4.803:=2))(mail={0}))",
            "objectGuid",
            "(|({0}={3}*)({1}={3}*)({2}={3}*))",
            "(&(|(&(objectClass={0})(!(userAccountControl:1.2.840.113556.1.4.803:=2))))(|{1}))");
        // Groups share the user id and name attributes. member serves as both membership
        // attributes, and every group filter adds a groupType bitwise-AND condition.
        var groupExtension = new GroupAttributes(
            "objectSid",
            "cn",
            "sAMAccountName",
            "mail",
            "(&(objectClass=group)(groupType:1.2.840.113556.1.4.803:=-2147483648)(|(sAMAccountName={0}*)(cn={0}*)))",
            "member",
            "member",
            "objectGuid",
            "(|({0}={2}*)({1}={2}*))",
            "(&(objectClass={0})(groupType:1.2.840.113556.1.4.803:=-2147483648)(|{1}))");
        var res = new Schema(commonAttributes, rootExtension, userExtension, groupExtension);

        return res;
    }

    protected internal override string GetDomainName(LdapConnection currentLdapConnection, string userPrincipalName)
    {
        string domain = string.Empty;
        // The preferred source is the referred server whose BaseDn equals this connection's
        // default naming context, compared ignoring case.
        var defaultNaming = GetDefaultNaming(currentLdapConnection);
        if (!string.IsNullOrEmpty(defaultNaming))
        {
            foreach (KeyValuePair<string, LdapServerInfo> ldapServerInfo in GetReferredServersForDefaultConnection()
            )
            {
                if (string.Compare(ldapServerInfo.Value.BaseDn, defaultNaming,
                        StringComparison.OrdinalIgnoreCase) == 0)
                {
                    domain = ldapServerInfo.Value.DomainName;
                    Trace.LogInformation(
                        $"LDAP: Get domain from server configuration, user {userPrincipalName}: domain = {domain}");
                    return domain;
                }
            }
        }

        if (string.IsNullOrWhiteSpace(userPrincipalName))
        {
            return domain;
        }

        var d = userPrincipalName.IndexOf("@", StringComparison.Ordinal);

        if (d <= 0)
        {
            return domain;
        }

        string tmpDomain = userPrincipalName.Substring(d + 1)
            .ToUpperInvariant();

        if (string.IsNullOrWhiteSpace(tmpDomain))
        {
            return domain;
        }

        var index = tmpDomain.IndexOf(".", StringComparison.Ordinal);
        // A suffix with no dot, or one that starts with a dot, is used whole.
        domain = index <= 0 ? tmpDomain : tmpDomain.Substring(0, index);
        Trace.LogInformation(
            $"LDAP: Get domain from UPN, user {userPrincipalName}: domain = {domain}");

        return domain;
    }

    protected internal override string GetUserSid(SearchResultEntry entry)
    {
        return GetSidByAttribute(Schema.UserAttributes.IdAttributeName, entry);
    }

    protected internal override string GetGroupSid(SearchResultEntry entry)
    {
        // Every attribute of the entry is logged as JSON before the SID is read.
        foreach (DictionaryEntry attribute in entry.Attributes)
        {
            Trace.LogInformation($"LDAP: GetGroupSid: attribute name: {attribute.Key}, values: {JsonConvert.SerializeObject(attribute.Value)}");
        }
        return GetSidByAttribute(Schema.GroupAttributes.IdAttributeName, entry);
    }
    protected internal override Collection<string> LoadReferringHostsFromSearchResponse(
        SearchResponse response)
    {
        var realServers = new Collection<string>();
        // With referrals off, no hosts are returned at all, not even those named in the response.
        if (!ConnectionInfo.FollowReferrals)
        {
            return realServers;
        }

        Collection<string> allServers = base.LoadReferringHostsFromSearchResponse(response);
        // Static referral hosts are upper-cased before the duplicate check, because Contains on
        // the collection compares case-sensitively.
        if (ConnectionInfo.FollowStaticReferrals)
        {
            ConcurrentDictionary<string, LdapServerInfo> staticServers = GetReferredServersForDefaultConnection();
            foreach (KeyValuePair<string, LdapServerInfo> keyValuePair in staticServers)
            {
                string upper = keyValuePair.Value.HostName.ToUpperInvariant();
                if (!allServers.Contains(upper))
                {
                    allServers.Add(upper);
                }
            }
        }

        foreach (string host in allServers)
        {
            // Hosts for the ForestDnsZones and DomainDnsZones partitions are skipped; this check
            // matches upper case only.
            if (host.Contains("FORESTDNSZONES") || host.Contains("DOMAINDNSZONES"))
            {
                continue;
            }

            realServers.Add(host);
        }

        return realServers;
    }

    protected override void BeforeGetPrincipalGroups(
        PrincipalBase principal,
        List<GroupPrincipal> groups)
    {
        if (!(principal is UserPrincipal))
        {
            return;
        }

        // The Domain Users SID is built from the user's account domain SID plus the well-known
        // Domain Users RID 513.
        var userId = new SecurityIdentifier(principal.Sid);
        SecurityIdentifier domainSid = userId.AccountDomainSid;
        var domainUserSid = new SecurityIdentifier(WellKnownSidType.AccountDomainUsersSid, domainSid);

        // With no primary group id recorded, the user is assumed to be in Domain Users, and that
        // group is added if it is found.
        if (principal.PrimaryGroupId.IsNullOrEmpty())
        {
            GroupPrincipal group = GetGroupBySid(domainUserSid.Value);
            if (group != null)
            {
                groups.Add(group);
                return;
            }
        }
        else
        {
            if (domainSid == null)
            {
                return;
            }

            // Otherwise the primary group SID is the domain SID, "-" and PrimaryGroupId. It is
            // added only when it equals Domain Users, as with PrimaryGroupId "513"; any other
            // primary group is not added here.
            var secGroup = new SecurityIdentifier(domainSid.Value + "-" + principal.PrimaryGroupId);
            if (secGroup == domainUserSid)
            {
                GroupPrincipal group = GetGroupBySid(secGroup.Value);
                if (group != null)
                {
                    groups.Add(group);
                }
            }
        }
    }

    protected override void ExecuteChangePassword(string userDistinguishedName, string oldPassword,
        string newPassword)
    {
        // The password change runs as a search object whose boolean result reports success; false
        // becomes a DirectoryServiceException naming the DN.
        var search = new LdapSearchChangeUserPassword(this, userDistinguishedName, oldPassword, newPassword);
        search.DoSearch(DefaultConnection);
        if (!search.SearchResult)
        {
            throw new DirectoryServiceException(
                $"Cannot change password for the user '{userDistinguishedName}'");
        }
    }

    public override List<string> GetDisabledUsersSids()
    {
        var search = new LdapSearchGetDisabledUsers(this, _disabledUserFilter);
        search.DoSearch(DefaultConnection);

        return search.SearchResult;
    }

    private static string ConvertUpnToDomainFormat(string userName)
    {
        // Split yields two parts only for exactly one '@'. "a@b@c" returns an empty string, and
        // "@sales" gives "sales\" with an empty user part.
        if (userName.Contains("@"))
        {
            string[] strs = userName.Split('@');
            if (strs.Length == 2)
            {
                string domain = strs[1];
                userName = strs[0];
                return domain + "\\" + userName;
            }
        }

        return string.Empty;
    }

    private string GetSidByAttribute(string attribute, SearchResultEntry entry)
    {
        Trace.LogInformation($"LDAP: GetGroupSid: attribute: " + attribute);
        object value = entry.GetFirstValue(attribute);
        byte[] bytes = null;

        // A SID returned as a string is read again as raw bytes before parsing.
        if (value is string str)
        {
            bytes = ConvertToByteArray(entry.Attributes[attribute].GetValues(typeof(byte[]))[0]);
            Trace.LogInformation(
                $"LDAP: GetGroupSid: attribute string value: {str} Length {str.Length} value {JsonConvert.SerializeObject(value)}");
        }
        else if (value != null)
        {
            bytes = ConvertToByteArray(value);
            Trace.LogInformation(
                $"LDAP: GetGroupSid: attribute value: {JsonConvert.SerializeObject(bytes)}");
        }

        // A missing or empty value gives an empty string; otherwise the SID is parsed from offset
        // 0.
        return bytes?.Length > 0 ? Convert.ToString(new SecurityIdentifier(bytes, 0)) ?? string.Empty : string.Empty;
    }

    private byte[] ConvertToByteArray(object value)
    {
        var bytes = (byte[])value;
        // A binary SID is 8 header bytes plus 4 bytes per sub-authority, and byte 1 holds the
        // sub-authority count; a count of 5 needs 28 bytes. Shorter arrays are padded with zero
        // bytes to that length, and longer arrays are returned unchanged.
        var adLen = 8 + 4 * bytes[1];
        if (bytes.Length < adLen)
        {
            Trace.LogInformation(
                $"LDAP: Incorrect conversion. Value: {value}, bytes len:{bytes.Length}");
            Array.Resize(ref bytes, adLen);
        }

        return bytes;
    }

    private ConcurrentDictionary<string, LdapServerInfo> GetReferredServersForDefaultConnection()
    {
        // A result is stored in the static map only when it is non-empty, so a server without
        // referral entries is queried again on every call.
        if (CrossReferredLdapServerInfosDictionary.ContainsKey(ConnectionInfo.Server))
        {
            return CrossReferredLdapServerInfosDictionary[ConnectionInfo.Server];
        }

        var search = new LdapSearchGetReferralHostInfo(this, string.Empty);
        search.DoSearch(DefaultConnection);

        if (search.SearchResult.Any())
        {
            CrossReferredLdapServerInfosDictionary.AddOrUpdate(ConnectionInfo.Server, search.SearchResult,
                (key, ldapInfo) => { return search.SearchResult; });
        }

        return search.SearchResult;
    }

    private List<UserPrincipal> TrySearchUsers(string expression)
    {
        if (expression == null)
        {
            throw new ArgumentNullException(nameof(expression));
        }

        // Starts as an empty list, so any error returns empty rather than null, which SearchUsers
        // relies on for its retry.
        var users = new List<UserPrincipal>();
        LdapConnection currentLdapConnection = null;

        try
        {
            UserAccountInfo inputUserAccountInfo = ParserUserAccountName(expression);
            currentLdapConnection = GetConnectionByAccountInfo(inputUserAccountInfo);
            users = SearchUsersByGivenConnection(inputUserAccountInfo.UserName, currentLdapConnection);
        }
        catch (Exception ex)
        {
            Trace.LogError(
                $"Exception: {ex.GetType().Name}, Message: {ex.Message}:");
        }
        finally
        {
            ReleaseConnection(currentLdapConnection);
        }

        return users;
    }

    /// <summary>
    /// A null name throws before the try and is not logged. Every later error is logged by type and
    /// message and returns null. The base Authenticate receives the original userName, not the
    /// parsed part.
    /// </summary>
    private UserPrincipal TryAuthenticate(string userName, string password)
    {
        if (userName == null)
        {
            throw new ArgumentNullException(nameof(userName));
        }

        UserPrincipal user;
        LdapConnection currentLdapConnection = null;
        try
        {
            UserAccountInfo inputUserAccountInfo = ParserUserAccountName(userName);
            currentLdapConnection = GetConnectionByAccountInfo(inputUserAccountInfo);
            user = Authenticate(userName, password, currentLdapConnection);
        }
        catch (Exception ex)
        {
            Trace.LogError(
                $"Exception: {ex.GetType().Name}, Message: {ex.Message}:");

            return null;
        }
        finally
        {
            ReleaseConnection(currentLdapConnection);
        }

        return user;
    }

    /// <summary>
    /// Mirrors TryAuthenticate, but returns the SSO attribute collection instead of a user.
    /// </summary>
    private PrincipalAttributeCollection TrySsoAuthenticate(string userName, string password)
    {
        if (userName == null)
        {
            throw new ArgumentNullException(nameof(userName));
        }

        PrincipalAttributeCollection principalAttributes;
        LdapConnection currentLdapConnection = null;
        try
        {
            UserAccountInfo inputUserAccountInfo = ParserUserAccountName(userName);
            currentLdapConnection = GetConnectionByAccountInfo(inputUserAccountInfo);
            principalAttributes = SsoAuthenticate(userName, password, currentLdapConnection);
        }
        catch (Exception ex)
        {
            Trace.LogError(
                $"Exception: {ex.GetType().Name}, Message: {ex.Message}:");

            return null;
        }
        finally
        {
            ReleaseConnection(currentLdapConnection);
        }

        return principalAttributes;
    }
    /// <summary>
    /// Domain-form names match a referred-server key by upper-cased domain name. UPN-form names
    /// match the first server whose HostName equals the UPN domain ignoring case. Other account
    /// types, or no match, return an empty string.
    /// </summary>
    private string FindHostByAccountInfo(UserAccountInfo inputUserAccountInfo)
    {
        ConcurrentDictionary<string, LdapServerInfo> referredServers = GetReferredServersForDefaultConnection();
        var host = string.Empty;
        switch (inputUserAccountInfo.AccountType)
        {
            case EUserAccountType.Domain:
            {
                if (referredServers.TryGetValue(inputUserAccountInfo.DomainName.ToUpperInvariant(),
                        out LdapServerInfo serverInfo))
                {
                    host = serverInfo.HostName;
                }

                break;
            }
            case EUserAccountType.Upn:
            {
                foreach (KeyValuePair<string, LdapServerInfo> kv in referredServers)
                {
                    LdapServerInfo ldapServerInfo = kv.Value;
                    if (string.Compare(ldapServerInfo.HostName, inputUserAccountInfo.DomainName,
                            StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        continue;
                    }

                    host = ldapServerInfo.HostName;
                    break;
                }

                break;
            }
        }

        return host;
    }
    /// <summary>
    /// Callers must pass the result to ReleaseConnection. A matched host gets a new connection on
    /// the configured port for each call; otherwise the shared default connection is returned.
    /// </summary>
    private LdapConnection GetConnectionByAccountInfo(UserAccountInfo inputUserAccountInfo)
    {
        if (!ConnectionInfo.FollowStaticReferrals)
        {
            return DefaultConnection;
        }

        var hostName = FindHostByAccountInfo(inputUserAccountInfo);
        if (!string.IsNullOrEmpty(hostName))
        {
            var ldapDirectoryIdentifier = new LdapDirectoryIdentifier(hostName, ConnectionInfo.Port);
            return CreateLdapConnection(ldapDirectoryIdentifier);
        }

        return DefaultConnection;
    }

    private void ReleaseConnection(LdapConnection connection)
    {
        // Only per-call connections are disposed; the shared DefaultConnection stays open for
        // other operations.
        if (connection != null && !ReferenceEquals(connection, DefaultConnection))
        {
            connection.Dispose();
        }
    }

    /// <summary>
    /// Value type for one referred server: its host, its base DN (matched against the default
    /// naming context in GetDomainName) and its domain name.
    /// </summary>
    internal struct LdapServerInfo
    {
        public string HostName;
        public string BaseDn;
        public string DomainName;

        public string GetInfo()
        {
            return $"LdapServer: Name({HostName}), Base({BaseDn}), DomainName({DomainName})";
        }
    }
}
