/*
 * Loads directory user entries into UserPrincipal objects for concrete searches that supply the
 * LDAP filter. The constructor fixes the requested attribute list and handles an "expression:"
 * prefix. The search base then hands each response to CheckSearchResponseWithValidResult, which
 * for OpenLDAP providers first runs a separate max-password-age search on the same connection.
 * Each non-null entry goes through LoadUserPrincipal, which fills in names, custom attributes,
 * password expiry and domain name. Every result goes into a thread-safe bag that grows across
 * calls and is read back through SearchResult.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Serilog;
using Dratavo.Connect.Common.Directories;
using Dratavo.Connect.Directories.Models;

namespace Dratavo.Connect.ManagementServer.Services.Ldap
{
    public abstract class LdapSearchGetUser : LdapSearchBase
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
        protected override HashSet<char> AllowedSearchChars { get; set; } = new HashSet<char>("abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789=,; \\#.&-_[]`~|@$%^?:{}!'()");

        private const string AttributePrincipalName = "msDS-PrincipalName";
        private const string AttributeUserAccountControl = "userAccountControl";
        private const string AttributePrimaryGroupId = "primaryGroupID";
        /// <summary>
        /// Bit 0x10000 of userAccountControl; when it is set, the account's password does not
        /// expire and no expiry date is reported.
        /// </summary>
        private const int UserAccountDontExpirePasswd = 65536;

        /// <summary>
        /// Collects principals from every response this instance handles; nothing clears it, so
        /// repeated calls add to the same set.
        /// </summary>
        private readonly ConcurrentBag<UserPrincipal> _searchResult = new ConcurrentBag<UserPrincipal>();

        protected LdapSearchGetUser(DirectoryServiceContext context, string searchObject)
            : base(context, searchObject)
        {
            // Checked here because the prefix test below dereferences searchObject.
            if (searchObject == null)
            {
                throw new ArgumentNullException("searchObject");
            }

            var userAttributes = Context.Schema.UserAttributes;
            var attributeList = new List<string>
                                    {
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
                                        userAttributes.GuidAttributeName
                                    };
            attributeList.AddRange(userAttributes.CustomAttributeNames);

            // Schema-supplied names may be empty or repeat the fixed ones, so blanks are dropped
            // and duplicates collapsed before the list is sent with the search.
            SearchAttributeList = attributeList.Where(s => !string.IsNullOrEmpty(s)).Distinct().ToArray();
            // A leading "expression:" in any case marks raw text: SearchString becomes what
            // follows, so "expression:(cn=a*)" yields "(cn=a*)".
            if (searchObject.StartsWith("expression:", StringComparison.OrdinalIgnoreCase))
            {
                SearchString = searchObject.Substring("expression:".Length);
            }
        }

        public override bool ChaseReferrals => Context.ConnectionInfo.FollowReferrals;

        /// <summary>
        /// Returns a new list copied from the bag, in no guaranteed order.
        /// </summary>
        protected internal virtual List<UserPrincipal> SearchResult => _searchResult.ToList();

        public override bool CheckSearchResponseWithValidResult(ICollection<SearchResultEntry> response, LdapConnection currentConnection)
        {
            // A null or empty response reports no valid result without running the max-age lookup.
            if (response == null || response.Count == 0)
            {
                return false;
            }

            var result = false;

            // Stays 0 unless the provider is OpenLDAP; the extra search runs once per response,
            // not once per entry.
            var maxPwdAge = 0L;
            if (Context.ConnectionInfo.ProviderType.IsOfTypeOrTest(DirectoriesProviderType.OPEN_LDAP))
            {
                var maxPwdAgeSearch = new LdapSearchGetMaxPwdAge(Context);
                maxPwdAgeSearch.DoSearch(currentConnection);
                maxPwdAge = maxPwdAgeSearch.SearchResult;
            }

            foreach (var obj in response)
            {
                if (obj != null)
                {
                    try
                    {
                        var userPrincipal = LoadUserPrincipal(obj, maxPwdAge);
                        // Success is reported as soon as one entry loads, even if other entries
                        // fail.
                        result = true;
                        _searchResult.Add(userPrincipal);
                    }
                    catch (ArgumentNullException ex)
                    {
                        Log.Error(ex, "Argument null exception, during a user principal loading");
                    }
                    catch (ArgumentException ex)
                    {
                        Log.Error(ex, "Argument exception, during a user principal loading");
                    }
                }
            }
            return result;
        }

        protected override bool IsValidSearchObject(string searchObject)
        {
            // Only the text after the prefix is passed to the base validation.
            if (searchObject.StartsWith("expression:"))
            {
                searchObject = searchObject.Substring("expression:".Length);
            }

            return base.IsValidSearchObject(searchObject);
        }

        private static DateTime? GetPasswordExpiryDate(SearchResultEntry entry, UserPrincipal principal, long maxPwdAge)
        {
            // Returns null when userAccountControl has the never-expire bit; for example, 66048
            // (0x10200) includes 65536, so no date is given.
            var userAccountControl = (string)entry.GetFirstValue(AttributeUserAccountControl);
            if (!string.IsNullOrEmpty(userAccountControl))
            {
                var control = int.Parse(userAccountControl, CultureInfo.InvariantCulture);
                if ((control & UserAccountDontExpirePasswd) == UserAccountDontExpirePasswd)
                {
                    return null;
                }
            }

            // Starts from the expiry already held by the principal and shifts it by maxPwdAge
            // ticks.
            var result = principal.PasswordExpiryDate;

            // A missing starting date, or a max age of 0, long.MaxValue or long.MinValue, yields
            // null. A negative age moves the date later: with -42 days in ticks, Subtract adds 42
            // days.
            if (result != null && maxPwdAge != long.MaxValue && maxPwdAge != long.MinValue && maxPwdAge != 0)
            {
                try
                {
                    result = result.Value.Subtract(TimeSpan.FromTicks(maxPwdAge));
                }
                catch (Exception)
                {
                    result = DateTime.Now;
                }
            }
            else
            {
                return null;
            }

            return result;
        }

        private UserPrincipal LoadUserPrincipal(SearchResultEntry entry, long maxPwdAge)
        {
            var userAttributes = Context.Schema.UserAttributes;
            // The string fields come from the first value of each schema-named attribute; the SID,
            // expiry and GUID are derived by the context.
            var userPrincipal = new UserPrincipal(
                this.Context.GetUserSid(entry),
                entry.DistinguishedName,
                (string)entry.GetFirstValue(userAttributes.AccountNameAttributeName),
                (string)entry.GetFirstValue(userAttributes.CommonNameAttributeName),
                (string)entry.GetFirstValue(userAttributes.EmailAttributeName),
                (string)entry.GetFirstValue(userAttributes.UserPrincipalNameAttributeName),
                Context.GetExpiryDate(entry),
                (string)entry.GetFirstValue(userAttributes.FirstNameAttributeName),
                (string)entry.GetFirstValue(userAttributes.MiddleNameAttributeName),
                (string)entry.GetFirstValue(userAttributes.LastNameAttributeName),
                (string)entry.GetFirstValue(userAttributes.PhoneNumberAttributeName),
                string.Empty,
                (string)entry.GetFirstValue(AttributePrimaryGroupId),
                Context.GetUserGuid(entry));

            // Counts every position in the custom list, including null names, so CustomProperty1
            // to CustomProperty3 map to the first three list slots. A null name in slot 1 leaves
            // CustomProperty1 untouched while slot 2 still fills CustomProperty2.
            var isFirst = 0;
            foreach (var customAttributeName in userAttributes.CustomAttributeNames)
            {
                isFirst++;
                if (customAttributeName != null)
                {
                    var customAttributeValue = (string) entry.GetFirstValue(customAttributeName);
                    // A null value is stored as-is in the map but becomes an empty string in the
                    // numbered properties.
                    userPrincipal.CustomAttributes.Add(customAttributeName, customAttributeValue);

                    if (isFirst == 1)
                    {
                        userPrincipal.CustomProperty1 = customAttributeValue ?? string.Empty;
                    }
                    else if (isFirst == 2)
                    {
                        userPrincipal.CustomProperty2 = customAttributeValue ?? string.Empty;
                    }
                    else if (isFirst == 3)
                    {
                        userPrincipal.CustomProperty3 = customAttributeValue ?? string.Empty;
                    }
                }
            }

            // Only OpenLDAP providers compute an expiry here; for all other providers it is set to
            // null.
            userPrincipal.PasswordExpiryDate = Context.ConnectionInfo.ProviderType.IsOfTypeOrTest(DirectoriesProviderType.OPEN_LDAP) ? GetPasswordExpiryDate(entry, userPrincipal, maxPwdAge) : null;

            userPrincipal.DomainName = GetDomainName(entry);

            return userPrincipal;
        }

        private string GetDomainName(SearchResultEntry entry)
        {
            string domainName = string.Empty;
            string userLogonName = (string) entry.GetFirstValue(AttributePrincipalName);
            if (!string.IsNullOrEmpty(userLogonName) && userLogonName.Contains("\\"))
            {
                var data = userLogonName.Split('\\');
                if (data.Length == 2)
                {
                    domainName = data[0];
                }
            }

            return domainName;
        }
    }
}
