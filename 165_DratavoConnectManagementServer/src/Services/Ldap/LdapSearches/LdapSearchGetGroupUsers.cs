/*
 * Finds all users of a group in two LDAP searches. The constructor's filter locates the group
 * object and requests its primaryGroupToken. When the response arrives, the first non-null entry
 * supplies the group's distinguished name and token. These build a user filter that matches nested
 * membership through the in-chain matching rule, or a primaryGroupID equal to the token. The
 * filter runs as a nested LdapSearchGetUserByPrimaryGroupId on the same connection, and its users
 * become this search's result.
 */
using System.Collections.Concurrent;
using System.DirectoryServices.Protocols;
using System.Globalization;
using Dratavo.Connect.Directories.Models;

namespace Dratavo.Connect.ManagementServer.Services.Ldap.LdapSearches;

/// <summary>Provides functionality to search users by groups membership.</summary>
public class LdapSearchGetGroupUsers : LdapSearchBase
{
    private ConcurrentBag<UserPrincipal> _searchResult = [];

    /// <summary>
    /// Initializes a new instance of <see cref="LdapSearchGetGroupUsers" />.
    /// </summary>
    /// <param name="context">Directory service context.</param>
    /// <param name="searchObject">Search group distinguished name.</param>
    public LdapSearchGetGroupUsers(DirectoryServiceContext context, string searchObject)
        : base(context, searchObject)
    {
        // Placeholder {0} is the searched value and goes last in the filter, matched against the
        // configured group id attribute on objects of the group class.
        LdapFilter = string.Format(
            CultureInfo.InvariantCulture,
            "(&({1}={2})({3}={0}))",
            SearchString,
            Context.Schema.GeneralAttributes.ObjectClassAttributeName,
            Context.Schema.GeneralAttributes.ObjectClassGroupAttributeValue,
            Context.Schema.GroupAttributes.IdAttributeName);

        // Only primaryGroupToken is requested because the entry's distinguished name comes with
        // the result anyway.
        SearchAttributeList = ["primaryGroupToken"];
    }

    /// <inheritdoc />
    public override bool ChaseReferrals => Context.ConnectionInfo.FollowReferrals;

    /// <summary>
    /// Gets the search result collection.
    /// </summary>
    protected internal virtual List<UserPrincipal> SearchResult => [.. _searchResult];

    /// <inheritdoc />
    public override bool CheckSearchResponseWithValidResult(ICollection<SearchResultEntry> response, LdapConnection? currentConnection)
    {
        // An empty or null response reports no valid result and runs no user search.
        if (response is null || response.Count == 0)
        {
            return false;
        }

        var result = false;
        foreach (var searchResultEntry in response)
        {
            if (searchResultEntry is null)
            {
                continue;
            }

            // A user's primary group is recorded as a matching primaryGroupID rather than through
            // memberOf, so the group's token is needed to find those users.
            var primaryGroupToken = searchResultEntry.GetFirstValue("primaryGroupToken");
            var groupDistinguishedName = searchResultEntry.DistinguishedName;

            // Example: object class attribute objectClass, user value user, DN "CN=Sales
            // (EU),DC=x" and token 513 give
            // (&(objectClass=user)(|(memberof:1.2.840.113556.1.4.1941:=CN=Sales
            // \28EU\29,DC=x)(primaryGroupID=513))).
            var filter = string.Format(
                CultureInfo.InvariantCulture,
                "(&({0}={1})(|(memberof:1.2.840.113556.1.4.1941:={2})(primaryGroupID={3})))",
                Context.Schema.GeneralAttributes.ObjectClassAttributeName,
                Context.Schema.GeneralAttributes.ObjectClassUserAttributeValue,
                EscapeFilterValue(groupDistinguishedName),
                primaryGroupToken);

            var search = new LdapSearchGetUserByPrimaryGroupId(Context, filter);
            // Passes the connection that produced the group result, so the user search goes to the
            // same server.
            search.DoSearch(currentConnection);
            _searchResult = new ConcurrentBag<UserPrincipal>(search.SearchResult);
            result = true;
            // Only the first non-null group entry is used; any further entries in the response are
            // ignored.
            break;
        }

        return result;
    }

    /// <summary>
    /// Escapes the five filter-special characters from RFC 4515 as a backslash plus two hex digits
    /// and copies every other character unchanged. For example, "a*b(c)" becomes "a\2ab\28c\29".
    /// </summary>
    private static string EscapeFilterValue(string value)
    {
        var builder = new System.Text.StringBuilder(value.Length);
        foreach (var c in value)
        {
            builder.Append(c switch
            {
                '\\' => "\\5c",
                '*' => "\\2a",
                '(' => "\\28",
                ')' => "\\29",
                '\0' => "\\00",
                _ => c.ToString(),
            });
        }

        return builder.ToString();
    }
}
