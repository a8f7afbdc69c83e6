/*
 * Finds a user account by its parsed user name, then checks the supplied password by binding the
 * search connection as that user. The first user that binds is kept in SearchResult. The check
 * runs under a lock because DoSearch may call it from several referral tasks at once. Once a user
 * is stored, later calls return true without binding again. Bind attempts go through
 * AuthenticateDifferentTypes, which chooses mechanisms from the connection's current AuthType and
 * leaves that AuthType changed after a success.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Globalization;
using System.Linq;
using System.Net;
using Serilog;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Directories.Models;

namespace Dratavo.Connect.ManagementServer.Services.Ldap.LdapSearches
{
    public class LdapSearchGetAuthenticUser : LdapSearchGetUser
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType!);
        private static readonly object SyncObject = new object();
        private string _password;
        private UserPrincipal? _authenticatedUser;

        public LdapSearchGetAuthenticUser(DirectoryServiceContext context, string searchObject, string password)
            : base(context, LdapSearchUtilities.EscapeValue(searchObject))
        {
            _password = password;
            var userAccountInfo = LdapConnectionUtilities.ParseUserAccountName(searchObject);
            LdapFilter = string.Format(CultureInfo.InvariantCulture, Context.Schema.UserAttributes.SearchPattern, LdapSearchUtilities.EscapeValue(userAccountInfo.UserName));
        }

        protected internal UserPrincipal? SearchResult => _authenticatedUser;

        public override bool CheckSearchResponseWithValidResult(ICollection<SearchResultEntry>? response, LdapConnection currentConnection)
        {
            if (currentConnection is null)
            {
                throw new ArgumentNullException(nameof(currentConnection));
            }

            // The lock object is static, so authentications on different instances are serialized
            // as well.
            lock (SyncObject)
            {
                if (_authenticatedUser is not null)
                {
                    return true;
                }

                // Users are examined only after the inherited user check accepts the response and
                // fills base.SearchResult.
                if (!base.CheckSearchResponseWithValidResult(response, currentConnection))
                {
                    return false;
                }

                var inputUserAccountInfo = LdapConnectionUtilities.ParseUserAccountName(SearchString);

                UserPrincipal? foundUser;
                // Several matches are resolved only for a domain account that has a domain name,
                // by picking the match whose domain equals it ignoring case. No such match gives
                // null, and two matches in that domain make SingleOrDefault throw
                // InvalidOperationException.
                if (base.SearchResult.Count > 1)
                {
                    if (inputUserAccountInfo.AccountType == EUserAccountType.Domain && !string.IsNullOrWhiteSpace(inputUserAccountInfo.DomainName))
                    {
                        // This will fix the case of same user name exists in two different domain.
                        foundUser = base.SearchResult.SingleOrDefault(o =>
                                                                     !string.IsNullOrWhiteSpace(o.DomainName) &&
                                                                     string.Compare(inputUserAccountInfo.DomainName, o.DomainName, StringComparison.OrdinalIgnoreCase) == 0);
                    }
                    else
                    {
                        // With no domain to tell them apart, several matches fail the check.
                        return false;
                    }
                }
                else
                {
                    // Zero matches give null here, and the check then fails below.
                    foundUser = base.SearchResult.SingleOrDefault();
                }

                if (foundUser == null)
                {
                    return false;
                }

                Log.Debug("LDAP Authentication. Account Name: {FoundUserAccountName}", foundUser.AccountName);
                Log.Debug("LDAP Authentication. Distinguished Name: {FoundUserDistinguishedName}", foundUser.DistinguishedName);
                Log.Debug("LDAP Authentication. Domain: {FoundUserDomainName}", foundUser.DomainName);

                var serviceUserCredential = Context.CreateNetworkCredentialForAuthentication(foundUser, _password, foundUser.DomainName);
                Log.Debug("LDAP Authentication. Credential User Name: {CredentialUserName}", serviceUserCredential.UserName);
                Log.Debug("LDAP Authentication. Credential Domain: {CredentialDomain}", serviceUserCredential.Domain);

                var authenticatedUser = AuthenticateDifferentTypes(currentConnection, foundUser, serviceUserCredential);
                Log.Debug("LDAP Authentication. (With) domain name: {B}", authenticatedUser != null);

                // If the bind that used the domain fails and the credential carried a domain, the
                // attempt is repeated with no domain.
                if (authenticatedUser == null && !string.IsNullOrEmpty(serviceUserCredential.Domain))
                {
                    var noDomainServiceUserCredential = Context.CreateNetworkCredentialForAuthentication(foundUser, _password, null);
                    authenticatedUser = AuthenticateDifferentTypes(currentConnection, foundUser, noDomainServiceUserCredential);
                    Log.Debug("LDAP Authentication. No domain name: {B}", authenticatedUser != null);
                }

                if (authenticatedUser == null)
                {
                    return false;
                }

                // The user is stored only after a successful bind, so a failed check leaves later
                // calls free to try the responses from other hosts.
                _authenticatedUser = authenticatedUser;

                return true;
            }
        }

        private UserPrincipal? AuthenticateDifferentTypes(LdapConnection currentConnection, UserPrincipal foundUser, NetworkCredential credential)
        {
            // The connection's AuthType on entry selects the sequence. Anonymous tries several
            // mechanisms, Basic binds by DN, and any other type binds once with the credential as
            // given.
            switch (currentConnection.AuthType)
            {
                case AuthType.Anonymous:
                {
                    // try to do the Kerberos bind first
                    currentConnection.AuthType = AuthType.Kerberos;
                    // A successful bind returns at once and leaves the connection on the mechanism
                    // that worked. Because the first success wins, the order Kerberos, Negotiate,
                    // then Basic matters.
                    if (TryLdapBinding(currentConnection, credential))
                    {
                        return foundUser;
                    }

                    // then try negotiate
                    currentConnection.AuthType = AuthType.Negotiate;
                    if (TryLdapBinding(currentConnection, credential))
                    {
                        return foundUser;
                    }

                    // do simple binds with user DN
                    currentConnection.AuthType = AuthType.Basic;

                    // if the password is null, then don't do the retry as it will succeed but is wrong, null password is the same as an Anonymous bind.
                    if (string.IsNullOrEmpty(_password))
                    {
                        currentConnection.AuthType = AuthType.Anonymous;
                        return null;
                    }

                    // When the distinguished name is known, it replaces the user name in the
                    // simple-bind credential; otherwise the credential built by the context is
                    // used.
                    if (!string.IsNullOrEmpty(foundUser.DistinguishedName))
                    {
                        credential = new NetworkCredential(foundUser.DistinguishedName, _password);
                    }

                    if (TryLdapBinding(currentConnection, credential))
                    {
                        return foundUser;
                    }

                    // Restoring Anonymous after each failure lets the no-domain retry run the
                    // whole sequence again.
                    currentConnection.AuthType = AuthType.Anonymous;
                    break;
                }

                case AuthType.Basic:
                {
                    // in this case, username/password was specified therefore credential was specified
                    if (string.IsNullOrEmpty(_password))
                    {
                        // An empty password fails before any bind is attempted.
                        return null;
                    }

                    if (!string.IsNullOrEmpty(foundUser.DistinguishedName))
                    {
                        credential = new NetworkCredential(foundUser.DistinguishedName, _password);
                    }

                    if (TryLdapBinding(currentConnection, credential))
                    {
                        return foundUser;
                    }

                    break;
                }

                default:
                {
                    // Other mechanisms bind once with the context's credential, unchanged.
                    if (TryLdapBinding(currentConnection, credential))
                    {
                        return foundUser;
                    }

                    break;
                }
            }

            return null;
        }

        private bool TryLdapBinding(LdapConnection connection, NetworkCredential credential)
        {
            if (credential == null)
            {
                return false;
            }

            // Any exception from Bind, including rejected credentials, is logged and counts as
            // failure. Returning normally means the server accepted the bind.
            try
            {
                connection.Bind(credential);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to bind connection");
                return false;
            }

            return true;
        }
    }
}
