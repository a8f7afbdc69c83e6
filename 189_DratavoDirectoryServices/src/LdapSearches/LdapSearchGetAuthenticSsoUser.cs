/*
 * Authenticates a single sign-on user in two steps. The inherited logic loads every matching
 * directory entry, then one candidate is chosen and its password is checked by binding on the
 * connection. Which candidate is chosen depends on how many entries were found and on the domain
 * in the account name. The bind strategy follows the connection's AuthType, and a successful bind
 * stores the candidate in SsoAuthenticateResult, which later calls treat as an early success.
 */
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Globalization;
using System.Net;
using System.Text;
using Microsoft.Extensions.Logging;
using Dratavo.DirectoryServices.Model;
namespace Dratavo.DirectoryServices.LdapSearches;

public class LdapSearchGetAuthenticSsoUser : LdapSearchAuthenticSsoUser
{
    /// <summary>
    /// Static, so one lock covers every instance: a whole check, including the temporary AuthType
    /// changes on the connection, runs for one search at a time.
    /// </summary>
    private static readonly object SyncObject = new object();

    private readonly string _password;
    /// <summary>
    /// Raw search object used to build the bind credential; the base class keeps its own separate
    /// copy.
    /// </summary>
    private readonly string _email;

    public LdapSearchGetAuthenticSsoUser(DirectoryServiceContext context, string searchObject, string password)
        : base(context, searchObject)
    {
        _password = password;
        _email = searchObject;
        // Runs on SearchString after the base constructor removed any "expression:" prefix; only
        // the parsed UserName, escaped, goes into the schema's search pattern.
        var accountInfo = DirectoryServiceContext.ParserUserAccountName(this.SearchString);

        LdapFilter = string.Format(CultureInfo.InvariantCulture, context.Schema.UserAttributes.SearchPattern, EscapeFilterValue(accountInfo.UserName));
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
    /// Hides the base list of the same name and is non-null only after a bind succeeded; inside
    /// this class the base list is reached through base.
    /// </summary>
    protected internal PrincipalAttributeCollection SsoAuthenticateResult { get; private set; }

    public override bool CheckSearchResponseWithValidResult(ICollection<SearchResultEntry> response,
        LdapConnection currentConnection)
    {
        if (currentConnection is null)
        {
            throw new ArgumentNullException(nameof(currentConnection));
        }

        lock (SyncObject)
        {
            // Check if the authentication had succeeded already
            if (SsoAuthenticateResult is not null)
            {
                return true;
            }

            // Returns false when no entry could be loaded; otherwise the base list holds at least
            // one candidate.
            if (!base.CheckSearchResponseWithValidResult(response, currentConnection))
            {
                return false;
            }

            // Validate users
            // If the connection use the password to validate the users
            // The user (or resolved user) is found, verify if the password is valid.
            var inputUserAccountInfo = DirectoryServiceContext.ParserUserAccountName(this.SearchString);
            PrincipalAttributeCollection ldapSsoAuthenticatedUser = null;

            // With several candidates, only a domain-qualified account name can choose one: the
            // entry whose DomainName equals the input domain, ignoring case. SingleOrDefault gives
            // null for no match and throws InvalidOperationException for more than one.
            if (base.SsoAuthenticateResult.Count is > 1)
            {
                if (inputUserAccountInfo.AccountType is DirectoryServiceContext.EUserAccountType.Domain && !string.IsNullOrWhiteSpace(inputUserAccountInfo.DomainName))
                {
                    ldapSsoAuthenticatedUser = base.SsoAuthenticateResult.SingleOrDefault(o => !string.IsNullOrWhiteSpace(o.DomainName) && string.Compare(inputUserAccountInfo.DomainName, o.DomainName, StringComparison.OrdinalIgnoreCase) == 0);
                }
                else
                {
                    return false;
                }
            }
            else
            {
                ldapSsoAuthenticatedUser = base.SsoAuthenticateResult.SingleOrDefault();
            }

            if (ldapSsoAuthenticatedUser is null)
            {
                return false;
            }

            // From here on the method returns true even if every bind fails; only
            // SsoAuthenticateResult shows whether the password was accepted.
            var networkCredential = Context.CreateNetworkCredentialForAuthentication(_email, _password);
            switch (currentConnection.AuthType)
            {
                case AuthType.Anonymous:
                    // For anonymous connections the binds are tried in turn, Kerberos, then
                    // Negotiate, then Basic, and each later one runs only if the earlier ones
                    // failed.
                    currentConnection.AuthType = AuthType.Kerberos;
                    if (TryLdapBinding(currentConnection, networkCredential))
                    {
                        this.SsoAuthenticateResult = ldapSsoAuthenticatedUser;
                    }
                    else
                    {
                        currentConnection.AuthType = AuthType.Negotiate;
                        if (TryLdapBinding(currentConnection, networkCredential))
                        {
                            this.SsoAuthenticateResult = ldapSsoAuthenticatedUser;
                        }
                        else
                        {
                            // Basic is a simple bind, so the distinguished name replaces the
                            // account name when it is known, and the attempt is skipped without a
                            // password.
                            currentConnection.AuthType = AuthType.Basic;
                            if (!string.IsNullOrEmpty(ldapSsoAuthenticatedUser.DistinguishedName))
                            {
                                networkCredential = new NetworkCredential(ldapSsoAuthenticatedUser.DistinguishedName,
                                    _password);
                            }
                            if (!string.IsNullOrEmpty(_password) && TryLdapBinding(currentConnection, networkCredential))
                            {
                                this.SsoAuthenticateResult = ldapSsoAuthenticatedUser;
                            }
                        }
                    }
                    // Restored whatever the outcome, so the connection's auth type is Anonymous
                    // again afterwards.
                    currentConnection.AuthType = AuthType.Anonymous;
                    break;

                case AuthType.Basic:
                    // Users must provide their account name and password if the Basic authentication type is used.
                    // So, if the password is null, then return false
                    if (string.IsNullOrEmpty(_password))
                    {
                        return false;
                    }

                    // This time the SearchString is a user principal name or an account name
                    // If use the Basic type of LDAP authentication, use the account name and password can't validate the user
                    // We have to use the distinguished name and password get the validation
                    if (!string.IsNullOrEmpty(ldapSsoAuthenticatedUser.DistinguishedName))
                    {
                        networkCredential = new NetworkCredential(ldapSsoAuthenticatedUser.DistinguishedName,
                            _password);
                    }
                    if (TryLdapBinding(currentConnection, networkCredential))
                    {
                        this.SsoAuthenticateResult = ldapSsoAuthenticatedUser;
                    }
                    break;

                default:
                    // Other auth types bind with the credential from
                    // CreateNetworkCredentialForAuthentication unchanged.
                    if (TryLdapBinding(currentConnection, networkCredential))
                    {
                        this.SsoAuthenticateResult = ldapSsoAuthenticatedUser;
                    }
                    break;
            }

            return true;
        }
    }

    /// <summary>
    /// Returns false for a null credential or when Bind throws for any reason; each attempt logs
    /// the user and domain, never the password.
    /// </summary>
    private bool TryLdapBinding(LdapConnection connection, NetworkCredential credential)
    {
        if (credential is null)
        {
            return false;
        }

        try
        {
            connection.Bind(credential);
        }
        catch (Exception)
        {
            Context.Trace.LogInformation(string.Format(CultureInfo.InvariantCulture, "LDAP: {0} Try LDAP Binding: user({1}) domain({2}) failed.",
                DateTime.Now.ToString(CultureInfo.InvariantCulture), credential.UserName, credential.Domain));

            return false;
        }

        Context.Trace.LogInformation(string.Format(CultureInfo.InvariantCulture, "LDAP: {0} Try LDAP Binding: user({1}) domain({2}) passed.",
            DateTime.Now.ToString(CultureInfo.InvariantCulture), credential.UserName, credential.Domain));

        return true;
    }
}
