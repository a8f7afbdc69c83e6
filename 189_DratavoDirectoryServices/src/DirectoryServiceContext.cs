/*
 * Provides the base LDAP directory context: it opens one bound default connection and answers
 * user, group, authentication and attribute lookups by running search objects against it. The
 * constructor fixes the schema, binds the default connection and, when one is configured, checks
 * the root container. Each public lookup builds a search from the LdapSearches namespace with this
 * context and runs it on DefaultConnection. The search results are then read through the helpers
 * here that extract SIDs, GUIDs, dates and multi-valued attributes using Schema. Default naming
 * contexts and root containers are cached in static dictionaries that every instance shares.
 * Subclasses supply GetDefaultSchema and can override the virtual hooks for group expansion,
 * credentials, password changes and authentication.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.DirectoryServices.Protocols;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using Microsoft.Extensions.Logging;
using Dratavo.DirectoryServices.LdapSearches;
using Dratavo.DirectoryServices.Model;
using Dratavo.DirectoryServices.Model.Schemas;
using Dratavo.Utilities;

namespace Dratavo.DirectoryServices;

public abstract class DirectoryServiceContext : IDirectoryServiceContext, IDisposable
{
    /// <summary>
    /// Shape of an account name as classified by ParserUserAccountName and ParserUserPrincipal.
    /// </summary>
    internal enum EUserAccountType
    {
        /// <summary>
        /// A domain-qualified name such as DOM\alice or DOM/alice, or a name@domain whose domain
        /// part has no dot.
        /// </summary>
        Domain,
        Upn,
        /// <summary>
        /// No usable domain part; the whole input is kept as UserName.
        /// </summary>
        NameOnly
    }

    /// <summary>
    /// Result of parsing an account name; DomainName and UserName are never null when built by the
    /// parser methods.
    /// </summary>
    internal struct UserAccountInfo
    {
        public string UserName;
        public string DomainName;
        public EUserAccountType AccountType;
    }

    /// <summary>
    /// Treats two groups as equal when their Sid values match, so nested group expansion can skip
    /// groups already collected.
    /// </summary>
    private static readonly IEqualityComparer<GroupPrincipal> GroupPrincipalComparer = new KeyedEqualityComparer<GroupPrincipal, string>(obj => obj.Sid);
    /// <summary>
    /// Caches default naming contexts by upper-cased host name; static, so all contexts in the
    /// process share it and entries are never removed.
    /// </summary>
    private static readonly ConcurrentDictionary<string, string> DefaultNamingDictionary = new ConcurrentDictionary<string, string>();
    /// <summary>
    /// Caches resolved root containers by upper-cased host name followed by the upper-cased given
    /// container, shared process-wide.
    /// </summary>
    private static readonly ConcurrentDictionary<string, string> CachedRootContainerDictionary = new ConcurrentDictionary<string, string>();
    private ILdapTimeoutSettings ConnectionSettings;

    /// <summary>
    /// Case-insensitive prefix that ParserUserAccountName strips before splitting a name into
    /// domain and user parts.
    /// </summary>
    protected internal const string ExpressionPrefix = "expression:";
    /// <summary>
    /// Verified root container DN; it stays null when ConnectionInfo gives no container.
    /// </summary>
    protected internal readonly string RootContainer;
    protected internal readonly LdapConnectionInfo ConnectionInfo;

    protected internal readonly ILogger Trace;
    public Schema Schema { get; }

    protected internal LdapConnection DefaultConnection { get; }

    // Building
    internal DirectoryServiceContext(LdapConnectionInfo connectionInfo, ILogger trace, ILdapTimeoutSettings connectionSettings)
    {
        // A null connectionInfo is rejected before anything reads from it.
        if (connectionInfo == null)
        {
            throw new ArgumentNullException(nameof(connectionInfo));
        }

        ConnectionInfo = connectionInfo;
        Trace = trace;

        // A schema supplied in connectionInfo wins; otherwise the subclass's GetDefaultSchema is
        // used, so that override must not depend on fields set later in this constructor.
        Schema = connectionInfo.Schema ?? GetDefaultSchema();
        // ConnectionSettings must be assigned before CreateLdapConnection, which reads its
        // OperationTimeout.
        ConnectionSettings = connectionSettings;
        // The default connection is bound immediately, so a wrong server or bad credentials makes
        // construction throw.
        DefaultConnection = CreateLdapConnection(new LdapDirectoryIdentifier(ConnectionInfo.Server, ConnectionInfo.Port));


        // Root container verification needs the bound DefaultConnection, so it has to follow the
        // line above; it throws DirectoryServiceException when the container cannot be found.
        if (!string.IsNullOrEmpty(ConnectionInfo.RootContainer))
        {
            RootContainer = VerifyRootContainer(ConnectionInfo.RootContainer);
        }
    }

    // Abstract method
    public abstract Schema GetDefaultSchema();

    public virtual UserPrincipal GetUser(string userName)
    {
        if (userName == null)
        {
            throw new ArgumentNullException(nameof(userName));
        }

        var searchGet = new LdapSearchGetUserByName(this, userName);
        searchGet.DoSearch(DefaultConnection);

        // SingleOrDefault returns null when nothing matched but throws when the search returns
        // more than one user.
        return searchGet.SearchResult.SingleOrDefault();
    }

    public virtual UserPrincipal GetUserByDN(string distinguishedName)
    {
        if (string.IsNullOrEmpty(distinguishedName))
        {
            throw new ArgumentNullException(nameof(distinguishedName));
        }

        var search = new LdapSearchGetUserByDN(this, distinguishedName);
        // The DN is passed both to the search and to the DN-based search call on the default
        // connection.
        search.DoDNBasedSearch(DefaultConnection, distinguishedName);
        return search.SearchUserResult().SingleOrDefault();
    }

    public virtual UserPrincipal GetUserByAccountName(string accountName)
    {
        if (accountName == null)
        {
            throw new ArgumentNullException(nameof(accountName));
        }

        var searchGet = new LdapSearchGetUserByAccountName(this, accountName);
        searchGet.DoSearch(DefaultConnection);

        return searchGet.SearchResult.SingleOrDefault();
    }

    public virtual UserPrincipal GetUserByPrincipalName(string userPrincipalName)
    {
        if (userPrincipalName == null)
        {
            throw new ArgumentNullException(nameof(userPrincipalName));
        }

        var searchGet = new LdapSearchGetUserByPrincipalName(this, userPrincipalName);
        searchGet.DoSearch(DefaultConnection);

        return searchGet.SearchResult.SingleOrDefault();
    }

    public virtual UserPrincipal GetUserBySid(string sid)
    {
        if (sid == null)
        {
            throw new ArgumentNullException(nameof(sid));
        }

        var searchGet = new LdapSearchGetUserBySid(this, sid);
        searchGet.DoSearch(DefaultConnection);

        return searchGet.SearchResult.SingleOrDefault();
    }

    public virtual List<UserPrincipal> SearchUsers(string expression)
    {
        if (expression == null)
        {
            throw new ArgumentNullException(nameof(expression));
        }
        // The expression is treated as a user name by LdapSearchGetUserByName, and every match is
        // returned.
        return SearchUsersByGivenConnection(expression, DefaultConnection);
    }

    public virtual List<UserPrincipal> SearchUsersByDN(string distinguishedName)
    {
        if (string.IsNullOrEmpty(distinguishedName))
        {
            throw new ArgumentNullException(nameof(distinguishedName));
        }

        return SearchUsersByDNAndGivenConnection(distinguishedName, DefaultConnection);
    }

    public virtual List<UserPrincipal> GetGroupUsers(string groupSid)
    {
        if (groupSid == null)
        {
            throw new ArgumentNullException(nameof(groupSid));
        }

        return [];
    }

    public virtual GroupPrincipal GetGroupBySid(string sid)
    {
        if (sid == null)
        {
            throw new ArgumentNullException(nameof(sid));
        }

        LdapSearchGetGroupBySid searchGet = new(this, sid);
        searchGet.DoSearch(DefaultConnection);

        return searchGet.SearchResult.SingleOrDefault();
    }

    /// <summary>
    /// Collects the groups a principal belongs to, optionally including groups reached through
    /// nesting, using extra searches on the default connection.
    /// </summary>
    public virtual List<GroupPrincipal> GetPrincipalGroups(PrincipalBase principal, bool requiredNestedGroups = true)
    {
        if (principal == null)
        {
            throw new ArgumentNullException(nameof(principal));
        }

        List<GroupPrincipal> result = new();
        // The hook may pre-fill the result; groups added there are not repeated by the nested
        // expansion because it skips SIDs already present.
        BeforeGetPrincipalGroups(principal, result);

        // Finds groups whose member value equals GetGroupMemberAttributeValue(principal), which is
        // the principal's distinguished name by default.
        LdapSearchGetGroupByPrincipalName searchGetGroups = new(this, GetGroupMemberAttributeValue(principal));
        searchGetGroups.DoSearch(DefaultConnection);

        result.AddRange(searchGetGroups.SearchResult);

        // When requiredNestedGroups is false only direct groups are returned, and
        // AfterGetPrincipalGroups is not called either.
        if (requiredNestedGroups)
        {
            // Every direct group is already in result before recursion starts, so a nested group
            // that loops back to a direct group is not searched again.
            foreach (var group in searchGetGroups.SearchResult)
            {
                GetPrincipalGroupsRecursive(DefaultConnection, group, result);
            }

            AfterGetPrincipalGroups(principal, result);
        }

        // Null entries, for example ones a hook added, are dropped from the returned list.
        return result.Where(g => g != null).ToList();
    }

    /// <summary>
    /// Always expands nested groups, because it calls GetPrincipalGroups with the default
    /// requiredNestedGroups of true.
    /// </summary>
    public virtual List<string> GetPrincipalGroupsSids(PrincipalBase principal)
    {
        return GetPrincipalGroups(principal).Select(group => group.Sid).ToList();
    }

    public virtual List<GroupPrincipal> SearchGroups(string expression)
    {
        // A null or empty expression gives null rather than an exception or an empty list.
        if (string.IsNullOrEmpty(expression))
        {
            return null;
        }

        var searchGet = new LdapSearchGetGroupByName(this, expression);
        searchGet.DoSearch(DefaultConnection);

        return searchGet.SearchResult;
    }

    public virtual UserPrincipal Authenticate(string userName, string password)
    {
        if (userName == null)
        {
            throw new ArgumentNullException(nameof(userName));
        }

        // Delegates to the protected overload, which runs the authentication search on the default
        // connection.
        return Authenticate(userName, password, DefaultConnection);
    }

    public virtual void ChangePassword(string userDistinguishedName, string oldPassword, string newPassword)
    {
        // An empty DN counts as missing here, but it raises ArgumentException instead of
        // ArgumentNullException.
        if (string.IsNullOrEmpty(userDistinguishedName))
        {
            throw new ArgumentException("can not be null", nameof(userDistinguishedName));
        }
        if (oldPassword == null)
        {
            throw new ArgumentNullException(nameof(oldPassword));
        }
        if (newPassword == null)
        {
            throw new ArgumentNullException(nameof(newPassword));
        }
        // Runs only after all three arguments pass their checks; the base ExecuteChangePassword
        // has an empty body.
        ExecuteChangePassword(userDistinguishedName, oldPassword, newPassword);
    }

    public virtual void Dispose()
    {
        // Releases the shared default connection that every lookup in this class uses.
        if (DefaultConnection != null)
        {
            DefaultConnection.Dispose();
        }
    }

    // Deprecated
    [Obsolete("GetLdapObjectProperties is deprecated, this function do not handle LDAP referring at all.")]
    public Dictionary<string, string> GetLdapObjectProperties(string filter, string[] properties)
    {
        if (string.IsNullOrEmpty(filter))
        {
            throw new ArgumentNullException(nameof(filter));
        }
        if (properties == null)
        {
            throw new ArgumentNullException(nameof(properties));
        }

        // Only the requested attributes are asked for, and the search starts at RootContainer.
        SearchRequest request = new(RootContainer, filter, SearchScope.Subtree, properties);
        var response = (SearchResponse)DefaultConnection.SendRequest(request);

        if (response == null)
        {
            return null;
        }

        // Referral references are not entries, so OfType keeps only real result entries; the first
        // match wins.
        var entry = response.Entries.OfType<SearchResultEntry>().FirstOrDefault();
        if (entry == null)
        {
            return null;
        }

        Dictionary<string, string> result = new();
        // A name repeated in properties makes Dictionary.Add throw ArgumentException.
        foreach (string attribute in properties)
        {
            // Convert.ToString turns a missing value into an empty string, so each requested
            // attribute gets a key even when the entry lacks it.
            string attrValue = Convert.ToString(entry.GetFirstValue(attribute), CultureInfo.InvariantCulture);
            result.Add(attribute, attrValue);
        }

        return result;
    }

    [Obsolete("GetLdapObjectProperties is deprecated, this function do not handle LDAP referring at all.")]
    public virtual void AddCertificate(string userName, byte[] certificateContent)
    {
        var user = GetUser(userName);
        if (user == null)
        {
            // The user is found by name first because the modify request needs the user's
            // distinguished name.
            throw new InvalidOperationException("User must exist");
        }

        DirectoryAttributeModification model = new()
        {
            Name = "userCertificate",
            Operation = DirectoryAttributeOperation.Add
        };

        model.Add(certificateContent);
        ModifyRequest request = new(user.DistinguishedName, model);
        var response = DefaultConnection.SendRequest(request);
        // A non-empty server error message is raised as InvalidOperationException.
        if (response != null && !string.IsNullOrEmpty(response.ErrorMessage))
        {
            throw new InvalidOperationException(response.ErrorMessage);
        }
    }

    public bool UpdateDeviceCompliancy(string deviceId, bool isManaged, bool isCompliant)
    {
        throw new InvalidOperationException("The Update Device Compliance is not supported by this implementation of Directory Service context");
    }

#pragma warning restore CS0618

    // Sso
    public UserPrincipal GetSsoUser(string userName)
    {
        if (userName == null)
        {
            throw new ArgumentNullException(nameof(userName));
        }

        var searchGet = new LdapSearchGetSsoUser(this, userName);
        searchGet.DoSearch(DefaultConnection);

        return searchGet.SearchResult.SingleOrDefault();
    }


    /// <summary>
    /// Reads the named attributes of one principal; when the search finds nothing the result is
    /// null.
    /// </summary>
    public PrincipalAttributeCollection GetPrincipalAttributeCollection(string username, string[] attributeNames)
    {
        if (string.IsNullOrWhiteSpace(username))
        {
            throw new ArgumentException("Cannot be null, empty or whitespace", nameof(username));
        }
        if (attributeNames == null)
        {
            throw new ArgumentNullException(nameof(attributeNames));
        }

        var searchGet = new LdapSearchPrincipalAttributeCollection(this, username, attributeNames);
        searchGet.DoSearch(DefaultConnection);

        return searchGet.PrincipalAttributes.FirstOrDefault();
    }

    // Internal methods
    internal static UserAccountInfo ParserUserPrincipal(UserPrincipal userPrincipal)
    {
        if (!string.IsNullOrEmpty(userPrincipal.DomainName))
        {
            // With a DomainName set the account is Domain-type no matter what UserPrincipalName
            // holds.
            return new UserAccountInfo
            {
                AccountType = EUserAccountType.Domain,
                DomainName = userPrincipal.DomainName,
                UserName = userPrincipal.AccountName ?? string.Empty
            };
        }

        if (!string.IsNullOrEmpty(userPrincipal.UserPrincipalName))
        {
            return ParserUserAccountName(userPrincipal.UserPrincipalName);
        }

        return new UserAccountInfo
        {
            AccountType = EUserAccountType.NameOnly,
            DomainName = string.Empty,
            UserName = userPrincipal.AccountName ?? string.Empty
        };
    }

    /// <summary>
    /// Splits an account name into domain and user parts by looking for a slash, a backslash or an
    /// @.
    /// </summary>
    internal static UserAccountInfo ParserUserAccountName(string accountName)
    {
        // Starts as NameOnly with the whole input, prefix included, as UserName; the parsing steps
        // below only overwrite fields when they match.
        var result = new UserAccountInfo
        {
            AccountType = EUserAccountType.NameOnly,
            DomainName = string.Empty,
            UserName = accountName ?? string.Empty
        };

        if (string.IsNullOrEmpty(accountName))
        {
            return result;
        }

        var name = accountName;
        if (accountName.StartsWith(ExpressionPrefix, StringComparison.OrdinalIgnoreCase))
        {
            // "expression:DOM\alice" becomes "DOM\alice" for parsing, but UserName keeps the
            // prefix unless the slash branch replaces it.
            name = accountName[ExpressionPrefix.Length..];
        }

        // Backslashes are made slashes, so DOM\alice and DOM/alice both split into ["DOM",
        // "alice"] giving Domain DOM, user alice.
        var temp = name.Replace("\\", "/");
        if (temp.Contains("/"))
        {
            var components = temp.Split('/');
            // Only exactly two parts count: "a/b/c" splits into three and stays NameOnly.
            if (components.Length == 2)
            {
                result.UserName = components[1];
                result.DomainName = components[0];
                result.AccountType = EUserAccountType.Domain;
            }
        }
        if (temp.Contains("@"))
        {
            var components = temp.Split('@');
            if (components.Length == 2)
            {
                result.DomainName = components[1];
                result.AccountType = result.DomainName.Contains(".") ? EUserAccountType.Upn : EUserAccountType.Domain;
            }
        }
        return result;
    }

    /// <summary>
    /// Creates an object of NetworkCredential with the given principal as UserName
    /// </summary>
    /// <param name="user">principal of the user</param>
    /// <param name="password">password of the user</param>
    /// <param name="domainName">domain part of the principal of the user</param>
    /// <returns>The object of NetworkCredential with the given principal and password as UserName and Credential respectively</returns>
    protected internal virtual NetworkCredential CreateNetworkCredentialForAuthentication(UserPrincipal user, string password, string domainName)
    {
        // A null user gives null; an empty domainName builds the credential without a domain.
        return user != null ? string.IsNullOrEmpty(domainName) ? new NetworkCredential(user.AccountName, password) : new NetworkCredential(user.AccountName, password, domainName) : null;
    }

    /// <summary>
    /// Creates an object of NetworkCredential with the given email as UserName
    /// </summary>
    /// <param name="email">email of the user</param>
    /// <param name="password">password of the user</param>
    /// <returns>The object of NetworkCredential with the given email and password as UserName and Credential respectively</returns>
    protected internal virtual NetworkCredential CreateNetworkCredentialForAuthentication(string email, string password)
    {
        // Either value being null gives null instead of a credential.
        return email != null && password != null ? new NetworkCredential(email, password) : null;
    }

    /// <summary>
    /// Reads the first value of the schema's user id attribute; the cast throws if the value is not
    /// a string.
    /// </summary>
    protected internal virtual string GetUserSid(SearchResultEntry entry)
    {
        return (string)entry.GetFirstValue(Schema.UserAttributes.IdAttributeName);
    }

    protected internal virtual string GetUserGuid(SearchResultEntry entry)
    {
        return GetObjectGuid(entry).ToString();
    }

    /// <summary>
    /// Reads the schema's GUID attribute and accepts either a text GUID or raw bytes; a missing
    /// value, any other type, or a value that fails to parse gives Guid.Empty.
    /// </summary>
    protected internal Guid GetObjectGuid(SearchResultEntry entry)
    {
        var guid = entry.GetFirstValue(Schema.UserAttributes.GuidAttributeName);
        if (guid == null)
        {
            return Guid.Empty;
        }

        try
        {
            // The runtime type name is matched, so only string and byte[] values are parsed.
            return guid.GetType().Name switch
            {
                "String" => new Guid(guid.ToString()),
                "Byte[]" => new Guid((byte[])guid),
                _ => Guid.Empty
            };
        }
        catch (Exception ex)
        {
            // Parse failures are logged and then mapped to Guid.Empty instead of being rethrown.
            Trace.LogError(ex.ToString());
            return Guid.Empty;
        }
    }

    protected internal virtual string GetGroupSid(SearchResultEntry entry)
    {
        return (string)entry.GetFirstValue(Schema.GroupAttributes.IdAttributeName);
    }

    protected internal virtual string GetGroupGuid(SearchResultEntry entry)
    {
        return GetObjectGuid(entry).ToString();
    }

    /// <summary>
    /// Turns the attribute named by PasswordLastSetTimeAttributeName, a Windows file time, into a
    /// UTC DateTime; a missing or unreadable value gives null.
    /// </summary>
    protected internal virtual DateTime? GetExpiryDate(SearchResultEntry entry)
    {
        var attributeStr = entry.GetFirstValue(Schema.UserAttributes.PasswordLastSetTimeAttributeName);
        if (attributeStr == null)
        {
            return null;
        }

        try
        {
            // Negative or non-numeric text makes ToUInt64 throw, and the catch below turns that
            // into null.
            var time = Convert.ToUInt64(attributeStr, CultureInfo.InvariantCulture);
            // A value equal to long.MaxValue yields null, not a date.
            if (time == long.MaxValue)
            {
                return null;
            }

            // Values above long.MaxValue become negative when cast to long, FromFileTimeUtc then
            // throws, and the catch returns null.
            return DateTime.FromFileTimeUtc((long)time);
        }
        catch (Exception ex)
        {
            Trace.LogError(ex.ToString());
            return null;
        }
    }

    protected internal virtual string GetDomainName(LdapConnection currentLdapConnection, string userPrincipalName)
    {
        return string.Empty;
    }

    /// <summary>
    /// Gathers upper-cased host names from a response's referrals and references, but only when
    /// FollowReferrals is set; otherwise the collection is empty.
    /// </summary>
    protected internal virtual Collection<string> LoadReferringHostsFromSearchResponse(SearchResponse response)
    {
        var hosts = new Collection<string>();

        if (!ConnectionInfo.FollowReferrals)
        {
            return hosts;
        }

        //1.referral attribute will be returned only on BaseObject search
        //2.reference actually comes from SearchResultReference that are embedded in SearchResponse.Entries So we can considered it a temp reference for testing purpose
        if (response != null)
        {
            if (response.Referral != null)
            {
                foreach (var referringHost in response.Referral)
                {
                    AddReferringHost(referringHost, hosts);
                }
            }

            if (response.References != null)
            {
                foreach (SearchResultReference reference in response.References)
                {
                    // Only the first URI of each reference is used; hosts are not de-duplicated.
                    AddReferringHost(reference.Reference[0], hosts);
                }
            }
        }

        return hosts;
    }

    /// <summary>
    /// Builds, configures and binds an LDAP connection with the context's credentials and settings;
    /// the caller owns and must dispose the result.
    /// </summary>
    protected internal LdapConnection CreateLdapConnection(LdapDirectoryIdentifier identifier)
    {
        if (identifier == null)
        {
            throw new ArgumentNullException(nameof(identifier));
        }

        // An unsupported authentication type throws NotImplementedException before any connection
        // object is created.
        var authenticationType = MapAuthenticationType(ConnectionInfo.AuthenticationType);
        // A null credential, when no user credential is configured, is passed straight to the
        // LdapConnection constructor.
        var credentials = CreateNetworkCredentialForDefaultBinding();
        var result = new LdapConnection(identifier, credentials, authenticationType);

        // LDAP protocol version 3 is set before the bind inside the try block.
        result.SessionOptions.ProtocolVersion = 3;
        var timeoutSetting = ConnectionSettings;
        result.Timeout = timeoutSetting.OperationTimeout;

        try
        {
            switch (ConnectionInfo.EncryptionType)
            {
                case EncryptionType.None:
                    // Sealing is a wldap32 option; OpenLDAP's libldap (off Windows) refuses it.
                    if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                    {
                        result.SessionOptions.Sealing = true;
                    }
                    break;
                case EncryptionType.Ssl:
                    result.SessionOptions.SecureSocketLayer = true;
                    break;
                default:
                    // Any encryption type other than None or Ssl throws; the catch then disposes
                    // the connection and wraps the error in DirectoryServiceException.
                    throw new NotImplementedException();
            }

            if (ConnectionInfo.AcceptUntrustedCertificate)
            {
                result.SessionOptions.VerifyServerCertificate = (_, _) => true;
            }

            // Automatic referral chasing is turned off; LoadReferringHostsFromSearchResponse
            // collects referral hosts instead.
            result.SessionOptions.ReferralChasing = ReferralChasingOptions.None;

            if (result.AuthType == AuthType.Anonymous)
            {
                try
                {
                    result.Bind();
                }
                catch (InvalidOperationException) //https://github.com/dotnet/corefx/issues/21096
                {
                    // If the anonymous bind throws InvalidOperationException, the bind is retried
                    // once with Basic authentication and the same credentials.
                    result.AuthType = AuthType.Basic;
                    result.Bind();
                }
            }
            else
            {
                result.Bind();
            }
        }
        catch (Exception ex)
        {
            // Every bind or setup failure disposes the half-built connection before rethrowing, so
            // no connection leaks.
            result.Dispose();
            // LDAP result code 49 with a message becomes InvalidCredentialException; every other
            // failure becomes DirectoryServiceException. Both name the first server and the bind
            // user.
            if (ex is LdapException e && e.ErrorCode == 49 && !string.IsNullOrEmpty(e.Message))
            {
                throw new InvalidCredentialException(string.Format(CultureInfo.InvariantCulture, "Unable to create LDAP connection to '{0}' with user {1}, error {2}", identifier.Servers[0], credentials == null ? string.Empty : credentials.UserName, ex.Message), ex);
            }

            throw new DirectoryServiceException(string.Format(CultureInfo.InvariantCulture, "Unable to create LDAP connection to '{0}' with user {1}, error {2}", identifier.Servers[0], credentials == null ? string.Empty : credentials.UserName, ex.Message), ex);
        }

        // AutoBind is switched on only after the explicit bind has succeeded.
        result.AutoBind = true;
        return result;
    }

    protected internal virtual NetworkCredential CreateNetworkCredentialForDefaultBinding()
    {
        if (ConnectionInfo.UserCredential == null)
        {
            return null;
        }

        var accountInfo = ParserUserAccountName(ConnectionInfo.UserCredential.Name);
        return accountInfo.AccountType == EUserAccountType.Domain ? new NetworkCredential(accountInfo.UserName, ConnectionInfo.UserCredential.Password, accountInfo.DomainName) : new NetworkCredential(accountInfo.UserName, ConnectionInfo.UserCredential.Password);
    }

    /// <summary>
    /// Returns the server's default naming context from the root DSE, cached by host name for all
    /// instances.
    /// </summary>
    protected internal string GetDefaultNaming(LdapConnection currentConnection)
    {
        if (currentConnection == null)
        {
            throw new ArgumentNullException(nameof(currentConnection));
        }

        // Host names are upper-cased so that differently cased names share one cache entry.
        var key = currentConnection.SessionOptions.HostName.ToUpperInvariant();
        if (DefaultNamingDictionary.ContainsKey(key))
        {
            return DefaultNamingDictionary[key];
        }

        LdapSearchGetRootDse search = new(this, Schema.RootDseAttributes.DefaultNamingContextAttributeName);
        search.DoSearch(currentConnection);
        // Null or empty results are not cached, so the next call queries the server again.
        if (search.SearchResult != null && search.SearchResult.Any())
        {
            _ = DefaultNamingDictionary.AddOrUpdate(key, search.SearchResult, (_, _) => search.SearchResult);
        }

        return search.SearchResult;
    }

    /// <summary>
    /// Resolves the search base for a connection: the given container when the server confirms it,
    /// otherwise the default naming context.
    /// </summary>
    protected internal string GetRootContainer(LdapConnection currentConnection, string givenContainer)
    {
        if (currentConnection == null)
        {
            throw new ArgumentNullException(nameof(currentConnection));
        }

        // For host "dc1" and container "ou=staff" the key is "DC1OU=STAFF"; with no container it
        // is just "DC1".
        var key = currentConnection.SessionOptions.HostName.ToUpperInvariant() + (string.IsNullOrEmpty(givenContainer) ? string.Empty : givenContainer.ToUpperInvariant());
        if (CachedRootContainerDictionary.ContainsKey(key))
        {
            return CachedRootContainerDictionary[key];
        }

        Trace.LogInformation(string.Format(CultureInfo.InvariantCulture, "LDAP: try get Root Container for {0}", key));
        if (!string.IsNullOrEmpty(givenContainer))
        {
            LdapSearchGetRootContainer search = new(this, givenContainer);
            search.DoSearch(currentConnection);
            // A container the server does not confirm falls through to the default naming context,
            // which is then cached under the same key.
            if (!string.IsNullOrEmpty(search.SearchResult))
            {
                _ = CachedRootContainerDictionary.AddOrUpdate(key, search.SearchResult, (_, _) => search.SearchResult);
                return search.SearchResult;
            }
        }

        var rootContainer = GetDefaultNaming(currentConnection);

        if (!string.IsNullOrEmpty(rootContainer))
        {
            // Only non-empty results are cached; an empty result is returned but retried next
            // time.
            _ = CachedRootContainerDictionary.AddOrUpdate(key, rootContainer, (_, _) => rootContainer);
        }

        return rootContainer;
    }

    /// <summary>
    /// Maps the configured authentication type to the protocol library's AuthType; any other value
    /// throws NotImplementedException.
    /// </summary>
    protected static AuthType MapAuthenticationType(AuthenticationType authenticationType)
    {
        return authenticationType switch
        {
            AuthenticationType.Anonymous => AuthType.Anonymous,
            AuthenticationType.Basic => AuthType.Basic,
            AuthenticationType.Negotiate => AuthType.Negotiate,
            AuthenticationType.Kerberos => AuthType.Kerberos,
            _ => throw new NotImplementedException(),
        };
    }

    private static void AddReferringHost(Uri uri, Collection<string> hosts)
    {
        // Host names are upper-cased to match the casing of the cache keys used elsewhere.
        var host = uri.Host.ToUpperInvariant();
        hosts.Add(host);
    }

    /// <summary>
    /// Runs before the direct group search and may add groups to the result list in advance.
    /// </summary>
    protected virtual void BeforeGetPrincipalGroups(PrincipalBase principal, List<GroupPrincipal> groups) { }

    /// <summary>
    /// Runs after nested expansion, and only when nested groups were requested.
    /// </summary>
    protected virtual void AfterGetPrincipalGroups(PrincipalBase principal, List<GroupPrincipal> groups) { }

    /// <summary>
    /// The value that group member searches match against; by default the principal's distinguished
    /// name.
    /// </summary>
    protected virtual string GetGroupMemberAttributeValue(PrincipalBase principal)
    {
        return principal.DistinguishedName;
    }

    protected virtual string GetGroupMemberOfAttributeValue(PrincipalBase principal)
    {
        return principal.DistinguishedName;
    }


    protected virtual void ExecuteChangePassword(string userDistinguishedName, string oldPassword, string newPassword)
    {
    }

    /// <summary>
    /// Runs the credential-checking search on the given connection and logs success or failure with
    /// a local timestamp; a failure returns null instead of throwing.
    /// </summary>
    protected virtual UserPrincipal Authenticate(string userName, string password, LdapConnection connection)
    {
        if (connection == null)
        {
            throw new ArgumentNullException(nameof(connection));
        }

        LdapSearchGetAuthenticUser getSearch = new(this, userName, password);
        getSearch.DoSearch(connection);

        var result = getSearch.SearchResult;
        if (result == null)
        {
            Trace.LogInformation(string.Format(CultureInfo.InvariantCulture, "LDAP: {0} Retrieving Authentic user {1} failed.", DateTime.Now.ToString(CultureInfo.InvariantCulture), userName));
            return null;
        }

        Trace.LogInformation(string.Format(CultureInfo.InvariantCulture, "LDAP: {0} Retrieving Authentic user {1} found.", DateTime.Now.ToString(CultureInfo.InvariantCulture), userName));
        return result;
    }

    public virtual PrincipalAttributeCollection AuthenticateSsoUser(string userName, string password)
    {
        return SsoAuthenticate(userName, password, DefaultConnection);
    }

    /// <summary>
    /// Like Authenticate but returns an attribute collection; a found user is logged at trace level
    /// while a failure is logged at information level.
    /// </summary>
    protected virtual PrincipalAttributeCollection SsoAuthenticate(string userName, string password, LdapConnection connection)
    {
        if (connection == null)
        {
            throw new ArgumentNullException(nameof(connection));
        }

        LdapSearchGetAuthenticSsoUser getSearch = new(this, userName, password);
        getSearch.DoSearch(connection);

        var searchResult = getSearch.SsoAuthenticateResult;

        if (searchResult == null)
        {
            Trace.LogInformation(string.Format(CultureInfo.InvariantCulture, "LDAP: {0} Retrieving Authentic user {1} failed.", DateTime.Now.ToString(CultureInfo.InvariantCulture), userName));
            return null;
        }
        Trace.LogTrace(string.Format(CultureInfo.InvariantCulture, "LDAP: {0} Retrieving Authentic user {1} found.", DateTime.Now.ToString(CultureInfo.InvariantCulture), userName));
        return searchResult;
    }

    protected List<UserPrincipal> SearchUsersByGivenConnection(string userName, LdapConnection connection)
    {
        if (userName == null)
        {
            throw new ArgumentNullException(nameof(userName));
        }

        Trace.LogError("Search users by username " + userName);
        LdapSearchGetUserByName search = new(this, userName);
        search.DoSearch(connection);

        var result = search.SearchResult;
        return result;
    }

    /// <summary>
    /// Runs the DN-based user search on an arbitrary connection; SearchUsersByDN wraps it for the
    /// default connection.
    /// </summary>
    protected List<UserPrincipal> SearchUsersByDNAndGivenConnection(string searchParameter, LdapConnection connection)
    {
        if (searchParameter == null)
        {
            throw new ArgumentNullException(nameof(searchParameter));
        }

        LdapSearchGetUserByDN search = new(this, searchParameter);
        search.DoDNBasedSearch(connection, searchParameter);
        return search.SearchUserResult();
    }

    /// <summary>
    /// Depth-first expansion: each group's own parent groups are searched, and any not already
    /// collected are added and then expanded in turn.
    /// </summary>
    protected void GetPrincipalGroupsRecursive(LdapConnection currentLdapConnection, PrincipalBase group, List<GroupPrincipal> result)
    {
        if (result == null)
        {
            throw new ArgumentNullException(nameof(result));
        }

        LdapSearchGetGroupByPrincipalName search = new(this, GetGroupMemberAttributeValue(group));
        search.DoSearch(currentLdapConnection);

        // Except compares by SID and also drops duplicates within one response, so each group is
        // added and searched at most once, which stops membership cycles.
        var subGroups = search.SearchResult.Except(result, GroupPrincipalComparer).ToList();
        foreach (var subGroup in subGroups)
        {
            result.Add(subGroup);
            GetPrincipalGroupsRecursive(currentLdapConnection, subGroup, result);
        }
    }

    /// <summary>
    /// Returns an attribute's values as strings; a missing or empty attribute gives null.
    /// </summary>
    protected internal virtual string[] GetMultiValuedAttributeValue(SearchResultEntry entry, string attributeName)
    {
        var result = new List<string>();
        var attribute = entry.Attributes[attributeName];
        if (attribute == null || attribute.Count < 1)
        {
            return null;
        }

        //Bbery[] is the default return type when trying to get member attributes of something that does not have one, such as a group with no members
        if (attribute[0].GetType() == typeof(byte[]))
        {
            // When the first value is bytes, only one string is produced: the SID built from the
            // entry's first id value when the id attribute was asked for.
            if (Schema.UserAttributes.IdAttributeName == attributeName)
            {
                var value = entry.GetFirstValue(attributeName);
                var sid = new SecurityIdentifier(value is string s ? System.Text.Encoding.Default.GetBytes(s) : (byte[])value, 0).Value;
                result.Add(sid);
            }
            else
            {
                // Otherwise the result is the entry's GUID attribute as text, whatever
                // attributeName was requested.
                var objectId = new Guid((byte[])entry.GetFirstValue(Schema.UserAttributes.GuidAttributeName)).ToString();
                result.Add(objectId);
            }
        }
        else
        {
            foreach (var item in attribute)
            {
                // Byte values are decoded as UTF-8; values of the GUID attribute are re-parsed so
                // they come out in the canonical Guid format.
                var stringValue = item is byte[] bytes ? System.Text.Encoding.UTF8.GetString(bytes) : item.ToString();
                result.Add(attributeName == Schema.UserAttributes.GuidAttributeName ? new Guid(stringValue).ToString() : stringValue);
            }
        }
        return [.. result];
    }

    /// <summary>
    /// The base context does not list disabled users; calling this always throws
    /// NotSupportedException.
    /// </summary>
    public virtual List<string> GetDisabledUsersSids()
    {
        throw new NotSupportedException("The operation is not supported by this implementation of Directory Service context");
    }

    /// <summary>
    /// Confirms through a search on the default connection that the configured container exists and
    /// returns the value the search reports.
    /// </summary>
    private string VerifyRootContainer(string givenContainer)
    {
        // A blank container gives an empty string without querying the server.
        if (string.IsNullOrWhiteSpace(givenContainer))
        {
            return string.Empty;
        }

        LdapSearchGetRootContainer search = new(this, givenContainer);
        search.DoSearch(DefaultConnection);

        if (string.IsNullOrEmpty(search.SearchResult))
        {
            // The message names the connected host and the container that was requested.
            throw new DirectoryServiceException(string.Format(CultureInfo.InvariantCulture, "Unable to Verify Root Container: Connection({0}),Root Container({1})", DefaultConnection.SessionOptions.HostName, givenContainer));
        }

        return search.SearchResult;
    }

    /// <summary>
    /// Looks up a list of user names in one batch search on the default connection; a null list
    /// throws ArgumentNullException.
    /// </summary>
    public List<UserPrincipal> SearchBatchOfUsers(List<string> users)
    {
        ArgumentNullException.ThrowIfNull(users);

        LdapSearchBatchQuery search = new(this, users);
        search.DoSearch(DefaultConnection);
        return search.SearchResult;
    }

    /// <summary>
    /// Group counterpart of SearchBatchOfUsers, likewise one batch search on the default
    /// connection.
    /// </summary>
    public virtual List<GroupPrincipal> SearchBatchOfGroups(List<string> groups)
    {
        ArgumentNullException.ThrowIfNull(groups);

        LdapSearchBatchQueryGroups search = new(this, groups);
        search.DoSearch(DefaultConnection);
        return search.SearchResult;
    }
}
