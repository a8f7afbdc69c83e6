/*
 * Base for user lookups. Each derived search sets its own LDAP filter, while this class fixes
 * which attributes are requested and turns every returned entry into a UserPrincipal. The
 * constructors build the attribute list from the context's user schema. When
 * CheckSearchResponseWithValidResult is handed a response, it first fetches the maximum password
 * age on Active Directory, then loads each entry through LoadUserPrincipal, which fills the custom
 * properties, password expiry date and domain name. Loaded principals collect in a thread-safe bag
 * that SearchResult copies out.
 */
using System.Collections.Concurrent;
using System.DirectoryServices.Protocols;
using System.Globalization;
using Microsoft.Extensions.Logging;

namespace Dratavo.DirectoryServices.LdapSearches;

using Model;

/// <summary>
/// Used to get the user details from LDAP based on different attributes but all returns the list of matching user with all attributes.
/// </summary>
/// <seealso cref="LdapSearchBase" />
public abstract class LdapSearchGetUser : LdapSearchBase
{
    /// <summary>
    /// Requested with the schema attributes so GetDomainName can split the domain part out of it.
    /// </summary>
    private const string AttributePrincipalName = "msDS-PrincipalName";
    private const string AttributeUserAccountControl = "userAccountControl";
    private const string AttributePrimaryGroupId = "primaryGroupID";
    /// <summary>
    /// Single bit 16 (value 65536) of userAccountControl; when it is set, GetPasswordExpiryDate
    /// returns null.
    /// </summary>
    private const int UserAccountDontExpirePasswd = 0b_0000_0000_0000_0001_0000_0000_0000_0000;
    /// <summary>
    /// Thread-safe so responses handled concurrently for the same search can all add to it; entries
    /// accumulate across calls and are never removed.
    /// </summary>
    private readonly ConcurrentBag<UserPrincipal> _searchResult = [];

    /// <summary>
    /// Initializes a new instance of the <see cref="LdapSearchGetUser" /> class.
    /// </summary>
    /// <param name="context">The context.</param>
    /// <param name="searchObjects">The search objects.</param>
    protected LdapSearchGetUser(DirectoryServiceContext context, List<string> searchObjects) : base(context, searchObjects) =>
        SetSearchAttributes(string.Empty);

    /// <summary>
    /// Initializes a new instance of the <see cref="LdapSearchGetUser" /> class.
    /// </summary>
    /// <param name="context">The context.</param>
    /// <param name="searchObject">The search object.</param>
    protected LdapSearchGetUser(DirectoryServiceContext context, string searchObject) : base(context, searchObject)
    {
        // The list constructor passes an empty string instead, which the prefix check in
        // SetSearchAttributes skips.
        if (searchObject == null) throw new ArgumentNullException(nameof(searchObject));
        SetSearchAttributes(searchObject);
    }

    private void SetSearchAttributes(string searchObject)
    {
        var userAttributes = Context.Schema.UserAttributes;

        // Always requested; if the schema leaves one of these null or empty, the filter below
        // drops it instead of sending an empty name.
        var attributes = new List<string>
        {
            // Common constant attributes - always required to process user search results
            userAttributes.IdAttributeName,
            userAttributes.AccountNameAttributeName,
            userAttributes.CommonNameAttributeName,
            userAttributes.EmailAttributeName,
            userAttributes.UserPrincipalNameAttributeName,
            userAttributes.PasswordLastSetTimeAttributeName,
            userAttributes.FirstNameAttributeName,
            userAttributes.MiddleNameAttributeName,
            userAttributes.LastNameAttributeName,
            userAttributes.PhoneNumberAttributeName,
            AttributeUserAccountControl,
            AttributePrincipalName,
            AttributePrimaryGroupId,
            userAttributes.GuidAttributeName,
        };

        // Custom schema attributes are appended, then empty names and duplicates are removed, so a
        // custom attribute that repeats one of the fixed names is requested once.
        attributes.AddRange(userAttributes.CustomAttributeNames);
        SearchAttributeList = attributes.Where(s => !string.IsNullOrEmpty(s)).Distinct().ToArray();

        // A value such as "expression:(cn=a*)" sets SearchString to "(cn=a*)"; the prefix match
        // ignores case, and other values leave SearchString untouched here.
        if (!string.IsNullOrEmpty(searchObject) && searchObject.StartsWith("expression:", StringComparison.OrdinalIgnoreCase))
            SearchString = searchObject.Substring("expression:".Length);
    }

    /// <summary>
    /// Gets a value indicating whether this search should follow referrals.
    /// </summary>
    /// <value>
    ///   <c>true</c> if referrals are being chased; otherwise, <c>false</c>.
    /// </value>
    public override bool ChaseReferrals => Context.ConnectionInfo.FollowReferrals;

    /// <summary>
    /// Returns a fresh copy of the bag in no guaranteed order; principals added later do not appear
    /// in a list already returned.
    /// </summary>
    protected internal virtual List<UserPrincipal> SearchResult => _searchResult.ToList();

    /// <summary>
    /// Check valid result from the LDAP search response.
    /// </summary>
    /// <param name="response">Search response.</param>
    /// <param name="currentConnection">Current LDAP connection.</param>
    /// <returns>True if valid principal found, otherwise False.</returns>
    public override bool CheckSearchResponseWithValidResult(ICollection<SearchResultEntry> response, LdapConnection currentConnection)
    {
        // Null or empty responses fail before the extra password-age search is started.
        if (response is not { Count: > 0 })
            return false;

        var isSuccess = false;

        var maxPwdAge = default(long);
        // The max password age comes from an extra search on the same connection, made once per
        // response and only for Active Directory; other providers keep 0 and always end with no
        // expiry date.
        if (Context.ConnectionInfo.ProviderType == ContextProviderType.ActiveDirectory)
        {
            var searchObject = new LdapSearchGetMaxPwdAge(Context);
            searchObject.DoSearch(currentConnection);
            maxPwdAge = searchObject.SearchResult;
        }

        // An entry that fails with an argument error is logged and skipped, so one bad entry does
        // not drop the rest; the call succeeds if at least one entry loads.
        foreach (var entry in response)
        {
            if (entry == null)
                continue;

            try
            {
                var principal = LoadUserPrincipal(entry, maxPwdAge);
                isSuccess = true;
                _searchResult.Add(principal);
            }
            catch (ArgumentNullException exp)
            {
                Context.Trace.LogError(exp, exp.Message);
            }
            catch (ArgumentException exp)
            {
                Context.Trace.LogError(exp, exp.Message);
            }
        }

        return isSuccess;
    }

    /// <summary>
    /// Example: a userAccountControl of "66048" gives 66048 &amp; 65536 = 65536, so null is
    /// returned. Otherwise the principal's current expiry value is shifted by maxPwdAge ticks: a
    /// negative age moves it later and a positive one earlier. An age of 0 or either long extreme
    /// yields null.
    /// </summary>
    private static DateTime? GetPasswordExpiryDate(SearchResultEntry entry, UserPrincipal principal, long maxPwdAge)
    {
        var value = entry.GetFirstValue(AttributeUserAccountControl) as string;
        if (!string.IsNullOrEmpty(value) &&
            (int.Parse(value, CultureInfo.InvariantCulture) & UserAccountDontExpirePasswd) == UserAccountDontExpirePasswd)
            return null;

        if (!principal.PasswordExpiryDate.HasValue || maxPwdAge == long.MaxValue || maxPwdAge == long.MinValue || maxPwdAge == 0)
            return null;

        try
        {
            return principal.PasswordExpiryDate.Value.Subtract(TimeSpan.FromTicks(maxPwdAge));
        }
        catch (Exception)
        {
            // Any failure of the shift, such as leaving the DateTime range, yields the current
            // local time instead of an exception.
            return DateTime.Now;
        }
    }

    private UserPrincipal LoadUserPrincipal(SearchResultEntry entry, long maxPwdAge)
    {
        var schema = Context.Schema.UserAttributes;
        var principal = new UserPrincipal(
                Context.GetUserSid(entry),
                entry.DistinguishedName,
                (string)entry.GetFirstValue(schema.AccountNameAttributeName),
                (string)entry.GetFirstValue(schema.CommonNameAttributeName),
                (string)entry.GetFirstValue(schema.EmailAttributeName),
                (string)entry.GetFirstValue(schema.UserPrincipalNameAttributeName),
                Context.GetExpiryDate(entry),
                (string)entry.GetFirstValue(schema.FirstNameAttributeName),
                (string)entry.GetFirstValue(schema.MiddleNameAttributeName),
                (string)entry.GetFirstValue(schema.LastNameAttributeName),
                (string)entry.GetFirstValue(schema.PhoneNumberAttributeName),
                string.Empty,
                (string)entry.GetFirstValue(AttributePrimaryGroupId),
                Context.GetUserGuid(entry))
            { };

        // The position counter rises before the null check, so slots follow schema order: for
        // names [null, "dept", "title"], dept goes to CustomProperty2 and title to
        // CustomProperty3. Names past the third land only in CustomAttributes.
        var i = 0;
        foreach (var attrName in schema.CustomAttributeNames)
        {
            i++;

            if (attrName == null)
                continue;

            var attributeValue = (string)entry.GetFirstValue(attrName);
            principal.CustomAttributes.Add(attrName, attributeValue);
            switch (i)
            {
                case 1:
                    principal.CustomProperty1 = attributeValue ?? string.Empty;
                    break;
                case 2:
                    principal.CustomProperty2 = attributeValue ?? string.Empty;
                    break;
                case 3:
                    principal.CustomProperty3 = attributeValue ?? string.Empty;
                    break;
            }
        }

        // Runs after construction because GetPasswordExpiryDate reads the principal's current
        // PasswordExpiryDate; non-AD providers always get null.
        principal.PasswordExpiryDate = Context.ConnectionInfo.ProviderType == ContextProviderType.ActiveDirectory
            ? GetPasswordExpiryDate(entry, principal, maxPwdAge)
            : null;

        principal.DomainName = GetDomainName(entry);
        return principal;
    }

    private string GetDomainName(SearchResultEntry entry)
    {
        var domainName = string.Empty;
        var principalName = entry.GetFirstValue(AttributePrincipalName) as string;
        if (!string.IsNullOrEmpty(principalName) && principalName.Contains(@"\"))
        {
            var sResult = principalName.Split('\\');
            switch (sResult.Length)
            {
                case 2:
                    domainName = sResult[0];
                    break;
            }
        }

        Context.Trace.LogInformation(string.Format(CultureInfo.InvariantCulture, "LDAP: Get user domain: [{0}]", domainName));
        return domainName;
    }
}
