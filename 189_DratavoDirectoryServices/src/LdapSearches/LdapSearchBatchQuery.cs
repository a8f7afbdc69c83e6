/*
 * Builds one LDAP filter that matches any of several users at once. Each search object becomes a
 * node from a schema template. The concatenated nodes go into the schema's batch pattern together
 * with the user object class value; an empty list yields an empty node string.
 */
using System.Globalization;
using System.Text;

namespace Dratavo.DirectoryServices.LdapSearches;

public class LdapSearchBatchQuery : LdapSearchGetUser
{
    public LdapSearchBatchQuery(DirectoryServiceContext context, List<string> searchObjects)
        : base(context, searchObjects)
    {
        var batchUserSearchFilter = new StringBuilder();

        foreach (var searhObject in this.SearchObjects)
        {
            // A value containing '@' is matched against the email attribute only; any other value
            // fills the template that takes the account-name, common-name and user-principal-name
            // attributes.
            if (searhObject.Contains('@'))
            {
                batchUserSearchFilter.Append(string.Format(this.Context.Schema.GeneralAttributes.CustomAttributeSearchNode, 
                Context.Schema.UserAttributes.EmailAttributeName, EscapeFilterValue(searhObject)));
            }
            else
            {
                batchUserSearchFilter.Append(string.Format(
                    this.Context.Schema.UserAttributes.UserPrincipalNameSearchNode,
                    Context.Schema.UserAttributes.AccountNameAttributeName,
                    Context.Schema.UserAttributes.CommonNameAttributeName,
                    Context.Schema.UserAttributes.UserPrincipalNameAttributeName,
                    EscapeFilterValue(searhObject)));
            }
        }

        LdapFilter = string.Format(CultureInfo.InvariantCulture, Context.Schema.UserAttributes.LdapBatchQueryUsersSearchPattern,
            Context.Schema.GeneralAttributes.ObjectClassUserAttributeValue, batchUserSearchFilter);
    }

    /// <summary>
    /// Escapes the characters that are special in LDAP filter values as a backslash plus two hex
    /// digits, so "a*(b)" becomes "a\2a\28b\29"; null or empty input is returned unchanged.
    /// </summary>
    private static string EscapeFilterValue(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return value;
        }

        var builder = new StringBuilder(value.Length);
        foreach (var c in value)
        {
            switch (c)
            {
                case '\\': builder.Append(@"\5c"); break;
                case '*': builder.Append(@"\2a"); break;
                case '(': builder.Append(@"\28"); break;
                case ')': builder.Append(@"\29"); break;
                case '\0': builder.Append(@"\00"); break;
                default: builder.Append(c); break;
            }
        }

        return builder.ToString();
    }
}
