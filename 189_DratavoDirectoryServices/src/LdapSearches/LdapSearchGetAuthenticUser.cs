/*
 * Authenticates a user against the directory. The constructor builds a filter from the escaped
 * user name of the supplied account, and the inherited search collects candidate entries.
 * CheckSearchResponseWithValidResult narrows those candidates to one user and then tries to bind
 * the current connection with that user's password through TryLdapBinding, which reports and logs
 * each attempt. SearchResult stays null until a bind succeeds, so it, not the return value, tells
 * whether the password was accepted. All instances share one lock, so checks run one at a time,
 * and once a result is set it short-circuits later calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.DirectoryServices.Protocols;
using System.Globalization;
using System.Linq;
using System.Net;
using Microsoft.Extensions.Logging;
using Dratavo.DirectoryServices.Model;

namespace Dratavo.DirectoryServices.LdapSearches
{
    public class LdapSearchGetAuthenticUser : LdapSearchGetUser
    {
        /// <summary>
        /// Static, so a single lock is shared by every instance of this class; it serializes the
        /// check-and-bind steps and the write of SearchResult.
        /// </summary>
        private static readonly object SyncObject = new object();
        private readonly string _password;

        public LdapSearchGetAuthenticUser(DirectoryServiceContext context, string searchObject, string password)
            : base(context, searchObject)
        {
            _password = password;
            // The parsed account supplies only the user name for the filter; the domain part, if
            // any, is used later to pick between several matching entries.
            var userAccountInfo = DirectoryServiceContext.ParserUserAccountName(SearchString);
            LdapFilter = string.Format(CultureInfo.InvariantCulture, Context.Schema.UserAttributes.SearchPattern,
                EscapeFilterValue(userAccountInfo.UserName));
        }

        /// <summary>
        /// Escapes the LDAP filter special characters as a backslash plus two hex digits, e.g.
        /// "a*(b)" becomes "a\2a\28b\29". The backslash is replaced first, because replacing it
        /// later would re-escape the backslashes inserted by the other replacements. Null or empty
        /// input is returned unchanged.
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            if (string.IsNullOrEmpty(value)) return value;
            return value.Replace("\\", "\\5c")
                .Replace("*", "\\2a")
                .Replace("(", "\\28")
                .Replace(")", "\\29")
                .Replace("\0", "\\00");
        }

        /// <summary>
        /// Hides the inherited collection of candidates, which is reached as base.SearchResult;
        /// this one is set only after a successful bind.
        /// </summary>
        protected internal UserPrincipal SearchResult { get; private set; }

        [SuppressMessage("ReSharper", "RedundantCheckBeforeAssignment")]
        [SuppressMessage("ReSharper", "ConditionIsAlwaysTrueOrFalse")]
        public override bool CheckSearchResponseWithValidResult(ICollection<SearchResultEntry> response,
            LdapConnection currentConnection)
        {
            if (currentConnection == null) throw new ArgumentNullException("currentConnection");
            lock (SyncObject)
            {
                // A previous call already authenticated the user, so later responses are not
                // examined again.
                if (SearchResult != null) return true;
                // The base check fills base.SearchResult with the candidate users from this
                // response.
                if (!base.CheckSearchResponseWithValidResult(response, currentConnection)) return false;
                var inputUserAccountInfo = DirectoryServiceContext.ParserUserAccountName(SearchString);

                UserPrincipal userPrincipal;
                // Several candidates can only be told apart by domain, so an input without a
                // domain-qualified account fails here. With a domain, SingleOrDefault returns null
                // when no candidate's domain matches and throws InvalidOperationException when
                // more than one does.
                if (base.SearchResult.Count > 1)
                {
                    if (inputUserAccountInfo.AccountType == DirectoryServiceContext.EUserAccountType.Domain &&
                        !string.IsNullOrWhiteSpace(inputUserAccountInfo.DomainName))
                    {
                        userPrincipal =
                            base.SearchResult.SingleOrDefault(
                                o =>
                                    !string.IsNullOrWhiteSpace(o.DomainName) &&
                                    string.Compare(inputUserAccountInfo.DomainName, o.DomainName,
                                        StringComparison.OrdinalIgnoreCase) == 0);
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    userPrincipal = base.SearchResult.SingleOrDefault();
                }

                if (userPrincipal == null) return false;
                // This credential serves the Kerberos, Negotiate and default binds; the
                // simple-bind paths replace it with the distinguished name when one is known.
                var credential = Context.CreateNetworkCredentialForAuthentication(userPrincipal, _password, userPrincipal.DomainName);

                switch (currentConnection.AuthType)
                {
                    case AuthType.Anonymous:
                        // for AD, first try Kerberos binding,
                        // then try negotiate and DN simple binding
                        currentConnection.AuthType = AuthType.Kerberos;
                        if (TryLdapBinding(currentConnection, credential))
                        {
                            SearchResult = userPrincipal;
                        }
                        else
                        {
                            currentConnection.AuthType = AuthType.Negotiate;
                            if (TryLdapBinding(currentConnection, credential))
                            {
                                SearchResult = userPrincipal;
                            }

                            // Reached after Negotiate whether or not it succeeded; the simple bind
                            // below runs only if neither earlier bind worked and a password was
                            // given.
                            currentConnection.AuthType = AuthType.Basic;
                            if (!string.IsNullOrEmpty(userPrincipal.DistinguishedName))
                                credential = new NetworkCredential(userPrincipal.DistinguishedName, _password);
                            if (SearchResult == null && !string.IsNullOrEmpty(_password) && TryLdapBinding(currentConnection, credential))
                            {
                                SearchResult = userPrincipal;
                            }
                        }

                        // Puts the connection back to anonymous so it keeps the auth type it came
                        // in with.
                        currentConnection.AuthType = AuthType.Anonymous;
                        break;
                    case AuthType.Basic:
                        // An LDAP simple bind with a name and an empty password counts as an
                        // unauthenticated bind and may succeed without any password check, so it
                        // is refused here.
                        if (string.IsNullOrEmpty(_password))
                        {
                            return false;
                        }
                        // A simple bind needs the entry's distinguished name; without one, the
                        // credential from the context is used as it is.
                        if (!string.IsNullOrEmpty(userPrincipal.DistinguishedName))
                            credential = new NetworkCredential(userPrincipal.DistinguishedName, _password);
                        if (TryLdapBinding(currentConnection, credential))
                        {
                            SearchResult = userPrincipal;
                            break;
                        }

                        break;
                    default:
                        // bind with the connection's own auth type
                        if (TryLdapBinding(currentConnection, credential))
                        {
                            SearchResult = userPrincipal;
                        }
                        break;
                }

                // True means one user was identified, not that the password worked; after a failed
                // bind SearchResult is still null.
                return true;
            }
        }

        /// <summary>
        /// Try Ldap binding.
        /// </summary>
        /// <param name="connection">Ldap connection.</param>
        /// <param name="credential">Network credential.</param>
        /// <returns>Try result.</returns>
        private bool TryLdapBinding(LdapConnection connection, NetworkCredential credential)
        {
            // A missing credential counts as a failed bind and never reaches Bind.
            if (credential == null)
            {
                return false;
            }
            // Any exception from Bind is taken as a failed attempt; only the user and domain are
            // logged, never the password.
            try
            {
                connection.Bind(credential);
            }
            catch (Exception)
            {
                Context.Trace.LogInformation(string.Format(CultureInfo.InvariantCulture, "LDAP: {0} Try LDAP Binding: user({1}) domain({2}) failed.", DateTime.Now.ToString(CultureInfo.InvariantCulture), credential.UserName, credential.Domain));
                return false;
            }
            Context.Trace.LogInformation(string.Format(CultureInfo.InvariantCulture, "LDAP: {0} Try LDAP Binding: user({1}) domain({2}) passed.", DateTime.Now.ToString(CultureInfo.InvariantCulture), credential.UserName, credential.Domain));
            return true;
        }
    }
}
