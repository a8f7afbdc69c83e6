/*
 * Turns LDAP search entries for a user into PrincipalAttributeCollection objects for a single
 * sign-on lookup. The constructor chooses the custom attributes to request and strips an optional
 * "expression:" prefix from the search string. On Active Directory,
 * CheckSearchResponseWithValidResult first reads the domain maximum password age over the same
 * connection. LoadPrincipalAttributes then builds one collection per entry and adds each to a
 * concurrent bag. The bag keeps growing across calls, and SsoAuthenticateResult hands derived
 * classes a copy of it.
 */
using System.Collections.Concurrent;
using System.DirectoryServices.Protocols;
using System.Globalization;
using Microsoft.Extensions.Logging;
using Dratavo.DirectoryServices.Model;

namespace Dratavo.DirectoryServices.LdapSearches;

public abstract class LdapSearchAuthenticSsoUser : LdapSearchBase
{
    private const string AttributePrincipalName = "msDS-PrincipalName";

    private const string AttributeUserAccountControl = "userAccountControl";

    private const string AttributePrimaryGroupId = "primaryGroupID";

    /// <summary>
    /// When this userAccountControl bit is set, GetPasswordExpiryDate returns null.
    /// </summary>
    private const int UserAccountDontExpirePasswd = 0x10000;

    private string _email;

    /// <summary>
    /// Entries from every call accumulate here; a ConcurrentBag keeps no insertion order.
    /// </summary>
    private readonly ConcurrentBag<PrincipalAttributeCollection> _ssoSearchResult =
        new ConcurrentBag<PrincipalAttributeCollection>();

    protected LdapSearchAuthenticSsoUser(DirectoryServiceContext context, string searchObject) 
        : base(context, searchObject)
    {
        if (searchObject == null)
        {
            throw new ArgumentNullException(nameof(searchObject));
        }

        _email = searchObject;

        // Get all custom attributes to be returned.
        var userAttributes = Context.Schema.UserAttributes;
        var customAttributeNames = new List<string>();
        customAttributeNames = userAttributes.CustomAttributeNames;

        // Null, empty and repeated names are dropped from the requested attributes;
        // LoadPrincipalAttributes still walks the unfiltered CustomAttributeNames.
        SearchAttributeList = customAttributeNames.Where(s => !string.IsNullOrEmpty(s)).Distinct().ToArray();

        // The base constructor already set SearchString to searchObject; "expression:abc" becomes
        // "abc", while _email keeps the prefixed text.
        if (searchObject.StartsWith("expression:", StringComparison.OrdinalIgnoreCase))
        {
            SearchString = searchObject.Substring("expression:".Length);
        }
    }

    /// <summary>
    /// Returns true when at least one entry was loaded. Null entries are skipped, and an entry
    /// whose loading throws ArgumentException is logged and left out while the rest continue.
    /// </summary>
    public override bool CheckSearchResponseWithValidResult(ICollection<SearchResultEntry> response,
        LdapConnection currentConnection)
    {
        if (response is null || response.Count is 0)
        {
            return false;
        }

        var foundResult = false;

        long maxPwdAge = 0;

        if (Context.ConnectionInfo.ProviderType == ContextProviderType.ActiveDirectory)
        {
            // Get domain password policy if the server type is Microsoft Active Directory Service
            var childSearch = new LdapSearchGetMaxPwdAge(Context);
            childSearch.DoSearch(currentConnection);
            maxPwdAge = childSearch.SearchResult;
        }

        foreach (var searchResultEntry in response)
        {
            if (searchResultEntry is null)
            {
                continue;
            }

            try
            {
                // Create the object returned to store its attributes.
                // Put entry container, entry attribute collection as the input paramters
                var principalAttributes = LoadPrincipalAttributes(searchResultEntry, maxPwdAge);

                foundResult = true;

                _ssoSearchResult.Add(principalAttributes);
            }
            catch (ArgumentNullException argumentNullException)
            {
                Context.Trace.LogError(argumentNullException, argumentNullException.Message);
            }
            catch (ArgumentException argumentException)
            {
                Context.Trace.LogError(argumentException, argumentException.Message);
            }
        }

        return foundResult;
    }

    private static DateTime? GetPasswordExpiryDate(
        SearchResultEntry entry,
        DateTime? passwordExpiryDate,
        long maxPwdAge)
    {
        var userAccountControl = (string)entry.GetFirstValue(AttributeUserAccountControl);
        // userAccountControl is parsed as a decimal integer: "66048" is 0x10200, whose 0x10000 bit
        // is set, so the result is null.
        if (!string.IsNullOrEmpty(userAccountControl) &&
            (int.Parse(userAccountControl, CultureInfo.InvariantCulture) & UserAccountDontExpirePasswd) ==
            UserAccountDontExpirePasswd)
        {
            return null;
        }

        DateTime? result;
        // 0, long.MinValue and long.MaxValue count as no usable policy. Subtracting a negative
        // tick count moves the date later: -864000000000 ticks (one day) yields the supplied date
        // plus one day.
        if (passwordExpiryDate.HasValue && maxPwdAge != long.MaxValue && maxPwdAge != long.MinValue && maxPwdAge != 0)
        {
            try
            {
                result = passwordExpiryDate.Value.Subtract(TimeSpan.FromTicks(maxPwdAge));
            }
            catch (Exception)
            {
                // If the domain password policy has not changed since the last query, we will
                // get the value of maximum password age from cache. There is no way to know whether
                // it is cache or not. That is why we have to add TRY...CATCH to avoid the invalid
                // operation exception.
                result = DateTime.Now;
            }
        }
        else
        {
            return null;
        }

        return result;
    }

    private PrincipalAttributeCollection LoadPrincipalAttributes(SearchResultEntry entry, long maxPwdAge)
    {
        var principalAttributes = new PrincipalAttributeCollection();
        principalAttributes.Type = "user";

        var principalCustomAttributes = new Dictionary<string, string[]>();

        // Overwritten by the next statement, which keeps null outside Active Directory and
        // otherwise feeds this date to GetPasswordExpiryDate.
        principalAttributes.PasswordExpiryDate = Context.GetExpiryDate(entry);
        principalAttributes.PasswordExpiryDate =
            Context.ConnectionInfo.ProviderType != ContextProviderType.ActiveDirectory
                ? (DateTime?)null
                : GetPasswordExpiryDate(entry, principalAttributes.PasswordExpiryDate, maxPwdAge);

        foreach (var customAttribute in Context.Schema.UserAttributes.CustomAttributeNames)
        {
            // A repeated name makes Add throw ArgumentException, which is caught per entry in
            // CheckSearchResponseWithValidResult.
            principalCustomAttributes.Add(customAttribute, Context.GetMultiValuedAttributeValue(entry, customAttribute));
        }

        principalAttributes.PrincipalAttributes = principalCustomAttributes;
        principalAttributes.DistinguishedName = entry.DistinguishedName;
        var emailParts = _email.Split('@');
        principalAttributes.DomainName = emailParts.Length > 1 ? emailParts[1] : string.Empty;

        return principalAttributes;
    }

    public override bool ChaseReferrals => this.Context.ConnectionInfo.FollowReferrals;

    /// <summary>
    /// Each read copies the bag into a new list, so later additions don't change a list already
    /// returned.
    /// </summary>
    protected internal virtual List<PrincipalAttributeCollection> SsoAuthenticateResult => [.. _ssoSearchResult];
}
