/*
 * Extends the name search so that, for each matching user, it returns a
 * PrincipalAttributeCollection holding the caller's requested attributes plus DN, UPN, domain name
 * and, on Active Directory, a password expiry date. The constructor adds the requested names to
 * the inherited attribute list so the server returns them. CheckSearchResponseWithValidResult then
 * loads every entry into the PrincipalAttributes bag.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using System.DirectoryServices.Protocols;
using System.Globalization;
using Dratavo.DirectoryServices.Model;

namespace Dratavo.DirectoryServices.LdapSearches;

/// <summary>
/// Search for specific attributes value for a user.
/// </summary>
/// <seealso cref="LdapSearchGetUser" />
public class LdapSearchPrincipalAttributeCollection : LdapSearchGetUserByName
{
    private const int PasswordDoesNotExpireFlag = 0b_0000_0000_0000_0001_0000_0000_0000_0000;
    private const string AttributeUserAccountControl = "userAccountControl";
    private const string UserType = "user";
    private readonly string[] _attributeNames;
    /// <summary>
    /// Thread-safe and only added to, so results from several responses accumulate.
    /// </summary>
    internal ConcurrentBag<PrincipalAttributeCollection> PrincipalAttributes { get; } = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="LdapSearchPrincipalAttributeCollection" /> class.
    /// </summary>
    /// <param name="context">The context.</param>
    /// <param name="searchObject">The object to search for.</param>
    public LdapSearchPrincipalAttributeCollection(DirectoryServiceContext context, string searchObject, string[] attributeNames) : base(context, searchObject)
    {
        // Duplicates are removed here because ToDictionary in LoadPrincipalAttributeCollection
        // would throw on a repeated key; a null array throws ArgumentNullException.
        _attributeNames = attributeNames.Distinct().ToArray();
        SearchAttributeList = SearchAttributeList.Union(_attributeNames).Distinct().ToArray();
    }

    public override bool CheckSearchResponseWithValidResult(ICollection<SearchResultEntry> response, LdapConnection currentConnection)
    {
        if (response == null || response.Count == 0)
            return false;

        // Lazy, so the extra max-password-age search on the same connection runs at most once per
        // response, and only when an Active Directory entry needs it; other providers get 0.
        var maxPwdAge = new Lazy<long>(() =>
        {
            if (Context.ConnectionInfo.ProviderType != ContextProviderType.ActiveDirectory)
                return default;

            var searchObject = new LdapSearchGetMaxPwdAge(Context);
            searchObject.DoSearch(currentConnection);
            return searchObject.SearchResult;
        });

        var isSuccess = false;

        // An entry that fails with an argument error is logged and skipped; the result is true
        // when at least one entry loads.
        foreach (var entry in response)
        {
            if (entry == null) continue;

            try
            {
                PrincipalAttributes.Add(LoadPrincipalAttributeCollection(entry, currentConnection, maxPwdAge));
                isSuccess = true;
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

        return isSuccess;
    }

    private PrincipalAttributeCollection LoadPrincipalAttributeCollection(SearchResultEntry entry, LdapConnection currentConnection, Lazy<long> maxPwdAgeLazy)
    {
        var principalUpn = (string)entry.GetFirstValue(Context.Schema.UserAttributes.UserPrincipalNameAttributeName);

        var principalAttributeCollection = new PrincipalAttributeCollection
        {
            Type = UserType,
            DistinguishedName = entry.DistinguishedName,
            UserPrincipalName = principalUpn,
            DomainName = Context.GetDomainName(currentConnection, principalUpn)
        };

        principalAttributeCollection.PasswordExpiryDate = Context.ConnectionInfo.ProviderType == ContextProviderType.ActiveDirectory
            ? GetPasswordExpiryDate(entry, maxPwdAgeLazy.Value)
            : null;

        // Every requested name becomes a key, mapped to what GetMultiValuedAttributeValue returns,
        // even when the entry lacks that attribute.
        principalAttributeCollection.PrincipalAttributes = _attributeNames.ToDictionary(i => i, i => Context.GetMultiValuedAttributeValue(entry, i));

        return principalAttributeCollection;
    }

    /// <summary>
    /// Example: a userAccountControl of "66048" gives 66048 &amp; 65536 = 65536, so null is
    /// returned. Otherwise the context's expiry date is shifted by maxPwdAge ticks. An age of 0 or
    /// either long extreme yields null, and leaving the DateTime range yields the current UTC time.
    /// </summary>
    private DateTime? GetPasswordExpiryDate(SearchResultEntry entry, long maxPwdAge)
    {
        var value = entry.GetFirstValue(AttributeUserAccountControl) as string;
        if (!string.IsNullOrEmpty(value) &&
            (int.Parse(value, CultureInfo.InvariantCulture) & PasswordDoesNotExpireFlag) == PasswordDoesNotExpireFlag)
            return null;

        var expiryDate = Context.GetExpiryDate(entry);

        if (!expiryDate.HasValue || maxPwdAge == long.MaxValue || maxPwdAge == long.MinValue || maxPwdAge == 0)
            return null;

        try
        {
            return expiryDate.Value.Subtract(TimeSpan.FromTicks(maxPwdAge));
        }
        catch (ArgumentOutOfRangeException)
        {
            return DateTime.UtcNow;
        }
    }
}
