/*
 * Principal models built from directory attribute values: PrincipalBase validates and stores the
 * identifiers that users and groups share, GroupPrincipal adds nothing but fixes the primary group
 * id to an empty string, and UserPrincipal adds name, contact, UPN and password expiry data. Both
 * constructors of each type run the same checks; the overloads differ only in whether a GUID is
 * supplied. Every string property getter maps a null or empty backing value to string.Empty, so
 * callers never get null from them. The two dictionaries, PasswordExpiryDate, DomainName and the
 * three custom properties stay writable after construction.
 */
using System;
using System.Collections.Generic;

namespace Dratavo.Connect.Directories.Models;

/// <summary>
/// Represent Domain group
/// </summary>
public sealed class GroupPrincipal : PrincipalBase
{
    /// <summary>
    /// ctor
    /// </summary>
    public GroupPrincipal(
        string sid,
        string distinguishedName,
        string accountName,
        string? displayName,
        string? emailAddress
    ) :
        base(sid, distinguishedName, accountName, displayName, emailAddress, string.Empty)
    {
    }

    /// <summary>
    /// ctor
    /// </summary>
    public GroupPrincipal(
        string sid,
        string distinguishedName,
        string accountName,
        string displayName,
        string? emailAddress,
        string? guid
        ) :
        base(sid, distinguishedName, accountName, displayName, emailAddress, string.Empty, guid)
    {
    }
}
/// <summary>
/// Represents the Principal-like object
/// </summary>
public abstract class PrincipalBase
{
    /// <summary>
    /// Backing fields may hold null or empty; the property getters below turn both into
    /// string.Empty.
    /// </summary>
    private string? _sid;
    private string? _distinguishedName;
    private string? _accountName;
    private string? _displayName;
    private string? _emailAddress;
    /// <summary>
    /// Stays empty for every GroupPrincipal, whose constructors pass string.Empty; only
    /// UserPrincipal forwards a caller value.
    /// </summary>
    private string? _primaryGroupId;
    /// <summary>
    /// Left null by the six-argument constructor, so Guid reads as empty there; the seven-argument
    /// one always assigns it.
    /// </summary>
    private string? _guid;

    /// <summary>
    /// ctor
    /// </summary>
    /// <exception cref="ArgumentNullException"></exception>
    /// <exception cref="ArgumentException"></exception>
    internal PrincipalBase(string sid, string distinguishedName, string? accountName, string? displayName, string? emailAddress, string primaryGroupId)
    {
        // Only null is rejected for sid; an empty or whitespace SID passes, and an empty one then
        // reads as string.Empty.
        if (sid == null)
        {
            throw new ArgumentNullException(nameof(sid));
        }
        // Distinguished and account names must carry visible text; null, empty or whitespace
        // throws ArgumentException naming the parameter.
        if (String.IsNullOrWhiteSpace(distinguishedName))
        {
            throw new ArgumentException("The value can be neither empty or whitespace-only string nor null.", nameof(distinguishedName));
        }
        if (String.IsNullOrWhiteSpace(accountName))
        {
            throw new ArgumentException("The value can be neither empty or whitespace-only string nor null.", nameof(accountName));
        }
        Sid = sid;
        DistinguishedName = distinguishedName;
        // The null-forgiving operator holds here because the whitespace check above has already
        // rejected null.
        AccountName = accountName!;
        // Without a display name the account name stands in, e.g. accountName "jdoe" with
        // displayName null gives DisplayName and ToString() "jdoe".
        DisplayName = displayName ?? accountName!;
        EmailAddress = emailAddress ?? string.Empty;
        // Each instance gets its own empty dictionaries, so principals do not share attribute
        // collections; the setters are private but the contents stay mutable.
        CustomAttributes = new Dictionary<string, string>();
        ExtraInformation = new Dictionary<string, object>();
        PrimaryGroupId = primaryGroupId;
    }

    /// <summary>
    /// ctor
    /// </summary>
    /// <exception cref="ArgumentNullException"></exception>
    /// <exception cref="ArgumentException"></exception>
    internal PrincipalBase(string sid, string distinguishedName, string? accountName, string? displayName, string? emailAddress, string primaryGroupId, string? guid)
    {
        // Same validation order as the other constructor, sid then distinguishedName then
        // accountName, so the first bad argument in that order is the one reported.
        if (sid == null)
        {
            throw new ArgumentNullException(nameof(sid));
        }
        if (String.IsNullOrWhiteSpace(distinguishedName))
        {
            throw new ArgumentException("The value can be neither empty or whitespace-only string nor null.", nameof(distinguishedName));
        }
        if (String.IsNullOrWhiteSpace(accountName))
        {
            throw new ArgumentException("The value can be neither empty or whitespace-only string nor null.", nameof(accountName));
        }
        // A null guid falls back to Guid.Empty formatted as text, so Guid is not empty in that
        // case; an empty guid string still reads back as string.Empty.
        Guid = guid ?? System.Guid.Empty.ToString();
        Sid = sid;
        DistinguishedName = distinguishedName;
        AccountName = accountName!;
        DisplayName = displayName ?? accountName!;
        EmailAddress = emailAddress ?? string.Empty;
        CustomAttributes = new Dictionary<string, string>();
        ExtraInformation = new Dictionary<string, object>();
        PrimaryGroupId = primaryGroupId;
    }

    public string PrimaryGroupId
    {
        // Reads as empty when unset; for users it is whatever text the caller passed.
        get => string.IsNullOrEmpty(_primaryGroupId) ? string.Empty : _primaryGroupId!;
        private set => _primaryGroupId = value;
    }

    public string Guid
    {
        get => string.IsNullOrEmpty(_guid) ? string.Empty : _guid!;
        private set => _guid = value;
    }

    /// <summary>
    /// Uniquely identifies the Principal in the AD
    /// </summary>
    public string Sid
    {
        get => string.IsNullOrEmpty(_sid) ? string.Empty : _sid!;
        private set => _sid = value;
    }


    /// <summary>
    /// Distinguished name of the principal
    /// </summary>
    public string DistinguishedName
    {
        get => string.IsNullOrEmpty(_distinguishedName) ? string.Empty : _distinguishedName!;
        private set => _distinguishedName = value;
    }

    /// <summary>
    /// SAMAccountName
    /// </summary>
    public string AccountName
    {
        get => string.IsNullOrEmpty(_accountName) ? string.Empty : _accountName!;
        private set => _accountName = value;
    }

    /// <summary>
    /// Display name of the principal
    /// </summary>
    public string DisplayName
    {
        get => string.IsNullOrEmpty(_displayName) ? string.Empty : _displayName!;
        private set => _displayName = value;
    }

    /// <summary>
    /// Email where the notifications are sent
    /// </summary>
    public string EmailAddress
    {
        get => string.IsNullOrEmpty(_emailAddress) ? string.Empty : _emailAddress!;
        private set => _emailAddress = value;
    }

    /// <summary>
    /// Starts empty; the reference is fixed, but any holder of the principal can add or change
    /// entries.
    /// </summary>
    public Dictionary<string, string> CustomAttributes { get; private set; }

    /// <summary>
    /// Same lifecycle as CustomAttributes, but the values are untyped objects.
    /// </summary>
    public Dictionary<string, object> ExtraInformation { get; private set; }

    /// <inheritdoc />
    public override string ToString()
    {
        // Never null because DisplayName falls back to string.Empty; it shows the account name
        // when no display name was given.
        return DisplayName;
    }
}
/// <summary>
/// Represent Directory user
/// </summary>
public sealed class UserPrincipal : PrincipalBase
{
    /// <summary>
    /// Optional text is stored raw, nulls included, and surfaced through getters that substitute
    /// string.Empty.
    /// </summary>
    private string? _userPrincipalName;
    private string? _firstName;
    private string? _middleName;
    private string? _lastName;
    private string? _domainName;
    private string? _phoneNumber;
    private string? _customProperty1;
    private string? _customProperty2;
    private string? _customProperty3;
    private string? _userName;
    /// <summary>
    /// Null means no expiry date was supplied; the constructors accept only DateTimeKind.Utc
    /// values.
    /// </summary>
    private DateTime? _passwordExpiryDate;

    /// <summary>
    /// ctor
    /// </summary>
    /// <param name="passwordExpiryDate">Needs to be given in UTC format</param>
    /// <exception cref="ArgumentException"></exception>
    public UserPrincipal(
        string sid,
        string distinguishedName,
        string accountName,
        string? displayName,
        string? emailAddress,
        string userPrincipalName,
        DateTime? passwordExpiryDate,
        string? firstName,
        string? middleName,
        string? lastName,
        string? phoneNumber,
        string? domainName,
        string primaryGroupId  // null is meant as being "no value" in this case, not the explicit absence of it...
    ) :
        base(sid, distinguishedName, accountName, displayName, emailAddress, primaryGroupId)
    {
        // Runs after the base constructor, so SID and name errors surface first; a Local or
        // Unspecified DateTime throws even when it denotes the intended instant, while null
        // passes.
        if (passwordExpiryDate.HasValue && passwordExpiryDate.Value.Kind != DateTimeKind.Utc)
        {
            throw new ArgumentException("The specified date must be in UTC format.", nameof(passwordExpiryDate));
        }
        UserPrincipalName = userPrincipalName;
        PasswordExpiryDate = passwordExpiryDate;
        // UserName mirrors the account name given to the constructor.
        UserName = accountName;
        // The ! only silences nullability warnings; a null is stored and the getter returns
        // string.Empty.
        FirstName = firstName!;
        MiddleName = middleName!;
        LastName = lastName!;
        PhoneNumber = phoneNumber!;
        // The domain comes from the UPN when it contains an @, else from domainName; the
        // IsNullOrEmpty test keeps Contains from being called on null.
        if (!String.IsNullOrEmpty(userPrincipalName) && userPrincipalName.Contains("@"))
        {
            DomainName = userPrincipalName.Substring((userPrincipalName.IndexOf('@') + 1));
        }
        else
        {
            DomainName = domainName!;
        }
        // The three custom properties start empty and can only be filled later through their
        // public setters.
        CustomProperty1 = String.Empty;
        CustomProperty2 = String.Empty;
        CustomProperty3 = String.Empty;
    }

    /// <summary>
    /// ctor
    /// </summary>
    /// <param name="passwordExpiryDate">Needs to be given in UTC format</param>
    /// <exception cref="ArgumentException"></exception>
    public UserPrincipal(
        string sid,
        string distinguishedName,
        string accountName,
        string? displayName,
        string? emailAddress,
        string userPrincipalName,
        DateTime? passwordExpiryDate,
        string? firstName,
        string? middleName,
        string? lastName,
        string? phoneNumber,
        string? domainName,
        string primaryGroupId,  // null is meant as being "no value" in this case, not the explicit absence of it...
        string guid
    ) :
        base(sid, distinguishedName, accountName, displayName, emailAddress, primaryGroupId, guid)

    {
        // Same body as the other constructor; the only difference is the guid forwarded to the
        // base.
        if (passwordExpiryDate.HasValue && passwordExpiryDate.Value.Kind != DateTimeKind.Utc)
        {
            throw new ArgumentException("The specified date must be in UTC format.", nameof(passwordExpiryDate));
        }
        UserPrincipalName = userPrincipalName;
        PasswordExpiryDate = passwordExpiryDate;
        UserName = accountName;
        FirstName = firstName!;
        MiddleName = middleName!;
        LastName = lastName!;
        PhoneNumber = phoneNumber!;
        if (!String.IsNullOrEmpty(userPrincipalName) && userPrincipalName.Contains("@"))
        {
            DomainName = userPrincipalName.Substring((userPrincipalName.IndexOf('@') + 1));
        }
        else
        {
            DomainName = domainName!;
        }
        CustomProperty1 = String.Empty;
        CustomProperty2 = String.Empty;
        CustomProperty3 = String.Empty;
    }

    /// <summary>
    /// UPN of the user
    /// </summary>
    public string UserPrincipalName
    {
        get => string.IsNullOrEmpty(_userPrincipalName) ? string.Empty : _userPrincipalName!;
        private set => _userPrincipalName = value;
    }

    /// <summary>
    /// Data expected in UTC time zone
    /// </summary>
    public DateTime? PasswordExpiryDate
    {
        // Returned unchanged, so callers must handle null as no date.
        get => _passwordExpiryDate;
        set => _passwordExpiryDate = value;
    }

    /// <summary>
    /// First name of the user
    /// </summary>
    public string FirstName
    {
        get => string.IsNullOrEmpty(_firstName) ? string.Empty : _firstName!;
        private set => _firstName = value;
    }

    /// <summary>
    /// Middle name of the user
    /// </summary>
    public string MiddleName
    {
        get => string.IsNullOrEmpty(_middleName) ? string.Empty : _middleName!;
        private set => _middleName = value;
    }

    /// <summary>
    /// Last name of the user
    /// </summary>
    public string LastName
    {
        get => string.IsNullOrEmpty(_lastName) ? string.Empty : _lastName!;
        private set => _lastName = value;
    }

    /// <summary>
    /// Domain Name of the user
    /// </summary>
    public string DomainName
    {
        get => string.IsNullOrEmpty(_domainName) ? string.Empty : _domainName!;
        // Publicly settable, so a later assignment replaces the value derived from the UPN or the
        // domainName argument.
        set => _domainName = value;
    }

    /// <summary>
    /// Phone number of the user
    /// </summary>
    public string PhoneNumber
    {
        get => string.IsNullOrEmpty(_phoneNumber) ? string.Empty : _phoneNumber!;
        private set => _phoneNumber = value;
    }

    /// <summary>
    /// SSO Device ID claim
    /// </summary>
    public string CustomProperty1
    {
        // Settable after construction; assigning null or empty reads back as string.Empty.
        get => string.IsNullOrEmpty(_customProperty1) ? string.Empty : _customProperty1!;
        set => _customProperty1 = value;
    }

    /// <summary>
    /// SSO MAC address claim
    /// </summary>
    public string CustomProperty2
    {
        get => string.IsNullOrEmpty(_customProperty2) ? string.Empty : _customProperty2!;
        set => _customProperty2 = value;
    }

    /// <summary>
    /// SSO Local MAC address claim
    /// </summary>
    public string CustomProperty3
    {
        get => string.IsNullOrEmpty(_customProperty3) ? string.Empty : _customProperty3!;
        set => _customProperty3 = value;
    }

    /// <summary>
    /// Account name of the user
    /// </summary>
    public string UserName
    {
        // Always equal to AccountName, since both are set from the same accountName argument.
        get => string.IsNullOrEmpty(_userName) ? string.Empty : _userName!;
        private set => _userName = value;
    }
}
