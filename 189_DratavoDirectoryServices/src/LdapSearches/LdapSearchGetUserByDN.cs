/*
 * Looks up users by distinguished name. The constructor escapes the DN into an equality filter,
 * and CheckSearchResponseWithValidResult turns each returned entry into a UserPrincipal through
 * this class's own LoadUserPrincipal and GetDomainName. Results go into this class's bag, which
 * SearchUserResult copies out; the inherited SearchResult reads the base class's separate bag. No
 * password-age search is made here, and LoadUserPrincipal sets no password expiry date itself.
 */
using System.Collections.Concurrent;
using System.DirectoryServices.Protocols;
using System.Globalization;
using System.Text;
using Dratavo.DirectoryServices.Model;
using Microsoft.Extensions.Logging;

namespace Dratavo.DirectoryServices.LdapSearches;

/// <summary>
/// Used to get the user details from LDAP based on distinguished name.
/// </summary>
/// <seealso cref="LdapSearchGetUser" />
public class LdapSearchGetUserByDN : LdapSearchGetUser
{
    private const string AttributePrimaryGroupId = "primaryGroupID";
    private const string AttributePrincipalName = "msDS-PrincipalName";

    /// <summary>
    /// Separate from the base class's private bag of the same name; only SearchUserResult exposes
    /// its contents.
    /// </summary>
    private readonly ConcurrentBag<UserPrincipal> _searchResult = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="LdapSearchGetUserByDN" /> class.
    /// </summary>
    /// <param name="context">The context.</param>
    /// <param name="dn">The distinguished name. This should be globally unique.</param>
    public LdapSearchGetUserByDN(DirectoryServiceContext context, string dn) : base(context, dn)
    {
        // The base constructor has already rejected a null dn. Example: "CN=Lab (IT),DC=x" becomes
        // "(distinguishedName=CN=Lab \28IT\29,DC=x)".
        LdapFilter = "(distinguishedName=" + EscapeFilterValue(dn) + ")";
    }

    /// <summary>
    /// Search the LDAP directory and return matching user.
    /// </summary>
    /// <returns>Search principal result.</returns>
    public List<UserPrincipal> SearchUserResult() => [.. _searchResult];

    /// <summary>
    /// Check valid result from the LDAP search response.
    /// </summary>
    /// <param name="response">Search response.</param>
    /// <param name="currentConnection">Current LDAP connection.</param>
    /// <returns>True if valid principal found, otherwise False.</returns>
    public override bool CheckSearchResponseWithValidResult(ICollection<SearchResultEntry> response, LdapConnection currentConnection)
    {
        if (response == null || response.Count == 0)
            return false;

        var isSuccess = false;
        // Passed through unchanged; this class's LoadUserPrincipal never computes an expiry date
        // from it.
        var maxPwdAge = default(long); // Default is no expiry
        // An entry that fails with an argument error is logged and skipped; the result is true
        // once any entry loads.
        foreach (var entry in response)
        {
            if (entry != null)
            {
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
        }

        return isSuccess;
    }

    /// <summary>
    /// Escapes the characters that are special in LDAP filter values (RFC 4515): backslash,
    /// asterisk, both parentheses and NUL each become a backslash plus two hex digits, so a *
    /// inside a DN matches literally instead of acting as a wildcard. Null or empty input is
    /// returned unchanged.
    /// </summary>
    private static string EscapeFilterValue(string value)
    {
        if (string.IsNullOrEmpty(value))
            return value;

        var builder = new StringBuilder(value.Length);
        foreach (var c in value)
        {
            switch (c)
            {
                case '\\':
                    builder.Append(@"\5c");
                    break;
                case '*':
                    builder.Append(@"\2a");
                    break;
                case '(':
                    builder.Append(@"\28");
                    break;
                case ')':
                    builder.Append(@"\29");
                    break;
                case '\0':
                    builder.Append(@"\00");
                    break;
                default:
                    builder.Append(c);
                    break;
            }
        }

        return builder.ToString();
    }

    /// <summary>
    /// Same mapping as the base class's loader but without the password expiry step; custom slots
    /// follow schema position and count null names too, so [null, "dept"] puts dept in
    /// CustomProperty2.
    /// </summary>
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
        {
        };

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

        principal.DomainName = GetDomainName(entry);
        return principal;
    }

    private string GetDomainName(SearchResultEntry entry)
    {
        var domainName = string.Empty;
        if (entry.GetFirstValue(AttributePrincipalName) is string principalName && !string.IsNullOrEmpty(principalName) && principalName.Contains(@"\"))
        {
            var sResult = principalName.Split('\\');
            if (sResult.Length == 2)
                domainName = sResult[0];
        }

        Context.Trace.LogInformation(string.Format(CultureInfo.InvariantCulture, "LDAP: Get user domain: [{0}]", domainName));
        return domainName;
    }
}
