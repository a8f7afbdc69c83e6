/*
 * Changes a user's password over LDAP by modifying the unicodePwd attribute. The constructor
 * treats the search object as a distinguished name and builds a filter for that user. When
 * CheckSearchResponseWithValidResult receives at least one non-null entry, it sends a single
 * modify request on the same connection. That request deletes the old password value and adds the
 * new one, and SearchResult records whether it went through.
 */
using System.DirectoryServices.Protocols;
using System.Globalization;
using System.Text;
using Microsoft.Extensions.Logging;

namespace Dratavo.DirectoryServices.LdapSearches;

public class LdapSearchChangeUserPassword : LdapSearchBase
{
    private const string PasswordAttributeName = "unicodePwd";

    private readonly string _newPassword;
    private readonly string _oldePassword;

    public LdapSearchChangeUserPassword(DirectoryServiceContext context, string searchObject, string oldPassword, string newPassword)
        : base(context, searchObject)
    {
        _oldePassword = oldPassword;
        _newPassword = newPassword;

        // Only cn is requested: the entry just shows that the distinguished name exists, and the
        // modify request targets SearchString.
        SearchAttributeList = new[] { "cn" };

        // The distinguished name is escaped inside the filter, so a DN containing '(' or '*' is
        // still matched literally.
        LdapFilter = string.Format(CultureInfo.InvariantCulture, "(&(objectCategory=user)(distinguishedName={0}))", EscapeFilterValue(SearchString));

        this.SearchResult = false;
    }

    protected internal bool SearchResult { get; private set; }

    public override bool CheckSearchResponseWithValidResult(ICollection<SearchResultEntry> response, LdapConnection currentConnection)
    {
        if (response is null || response.Count is 0)
        {
            return false;
        }

        // The password change runs at most once per call, against SearchString rather than the DN
        // of a returned entry.
        if (response.Any(entry => entry is not null) 
            && ExecuteChangePassword(this.SearchString, _oldePassword, _newPassword, currentConnection))
        {
            this.SearchResult = true;
            return true;
        }

        return false;
    }

    /// <summary>
    /// The delete of the old value and the add of the new one travel in one ModifyRequest, in that
    /// order. The directory accepts the delete only if it matches the current password, so a wrong
    /// old password makes SendRequest throw.
    /// </summary>
    private static void ReplacePassword(LdapConnection connection, string userDistinguishedName, string oldPassword,
        string newPassword)
    {
        DirectoryAttributeModification deleteOldPasswordModification = new ()
        {
            Name = PasswordAttributeName
        };
        deleteOldPasswordModification.Add(GetPasswordData(oldPassword));
        
        deleteOldPasswordModification.Operation = DirectoryAttributeOperation.Delete;
        DirectoryAttributeModification addNewPasswordModification = new()
        {
            Name = PasswordAttributeName
        };
        addNewPasswordModification.Add(GetPasswordData(newPassword));
        
        addNewPasswordModification.Operation = DirectoryAttributeOperation.Add;
        ModifyRequest request = new (userDistinguishedName, deleteOldPasswordModification, addNewPasswordModification);
        connection.SendRequest(request);
    }

    private static void ResetPassword(LdapConnection connection, string userDistinguishedName, string newPassword)
    {
        DirectoryAttributeModification replaceNewPasswordModification = new()
        {
            Name = PasswordAttributeName
        };
        replaceNewPasswordModification.Add(GetPasswordData(newPassword));
        
        replaceNewPasswordModification.Operation = DirectoryAttributeOperation.Replace;
        ModifyRequest request = new (userDistinguishedName, replaceNewPasswordModification);
        connection.SendRequest(request);
    }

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

    /// <summary>
    /// Active Directory expects unicodePwd as the password wrapped in double quotes and encoded as
    /// UTF-16LE: "abc" becomes the 5 characters "\"abc\"", which is 10 bytes.
    /// </summary>
    private static byte[] GetPasswordData(string password)
    {
        var sysPassword = string.Format(CultureInfo.CurrentCulture, "\"{0}\"", password);

        return Encoding.Unicode.GetBytes(sysPassword);
    }

    /// <summary>
    /// Returns true only when SendRequest returns without throwing; it throws
    /// DirectoryOperationException for a non-success result, and every exception is logged and
    /// turned into false.
    /// </summary>
    private bool ExecuteChangePassword(string userDistinguishedName, string oldPassword, string newPassword,
        LdapConnection connection)
    {
        try
        {
            ReplacePassword(connection, userDistinguishedName, oldPassword, newPassword);

            return true;
        }
        catch (DirectoryOperationException ex)
        {
            Trace.LogError(ex, ex.Message);
        }
        catch (Exception ex)
        {
            Trace.LogError(ex, ex.Message);
        }
        return false;
    }
}
