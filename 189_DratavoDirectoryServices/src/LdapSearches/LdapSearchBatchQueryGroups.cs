/*
 * Builds one LDAP filter matching any of several groups. Each name fills the group principal-name
 * node template together with the account-name and common-name attributes. The joined nodes are
 * then placed into the batch group pattern with the group object class value.
 */
using System.Globalization;
using System.Text;

namespace Dratavo.DirectoryServices.LdapSearches;

public class LdapSearchBatchQueryGroups : LdapSearchGetGroup
{
    public LdapSearchBatchQueryGroups(DirectoryServiceContext context, List<string> searchObjects)
        : base(context, searchObjects)
    {
        var batchUserSearchFilter = new StringBuilder();

        foreach (var searhObject in SearchObjects)
        {
            batchUserSearchFilter.Append(string.Format(Context.Schema.GroupAttributes.GroupPrincipalNameSearchNode,
                Context.Schema.GroupAttributes.AccountNameAttributeName,
                Context.Schema.GroupAttributes.CommonNameAttributeName, EscapeFilterValue(searhObject)));
        }

        LdapFilter = string.Format(CultureInfo.InvariantCulture, Context.Schema.GroupAttributes.LdapBatchQueryGroupSearchPattern,
            Context.Schema.GeneralAttributes.ObjectClassGroupAttributeValue, batchUserSearchFilter);
    }

    /// <summary>
    /// Replaces backslash, '*', '(', ')' and NUL with their hex escapes, so a name like "ops(eu)"
    /// becomes "ops\28eu\29"; null or empty values pass through.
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
