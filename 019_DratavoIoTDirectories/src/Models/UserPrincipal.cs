using System;

namespace Dratavo.IoT.Directories.Models;

/// <summary>
/// Represents a user principal in a directory store.
/// </summary>
public sealed class UserPrincipal : PrincipalBase
{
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
    private DateTime? _passwordExpiryDate;

    /// <summary>
    /// Initializes a new instance of the class.
    /// </summary>
    /// <param name="sid"> The SID. </param>
    /// <param name="distinguishedName"> The distinguished name. </param>
    /// <param name="accountName"> The account name (sAMAccountName attribute). </param>
    /// <param name="displayName"> The display name. </param>
    /// <param name="emailAddress"> The email address. </param>
    /// <param name="userPrincipalName"> The user principal name (UPN). </param>
    /// <param name="passwordExpiryDate"> The password expiry date. </param>
    /// <param name="firstName"> The first name. </param>
    /// <param name="middleName"> The middle name. </param>
    /// <param name="lastName"> The last name. </param>
    /// <param name="phoneNumber"> The phone number. </param>
    /// <param name="domainName"> The domain name. </param>
    /// <param name="primaryGroupId"> The primary group Id. </param>
    /// <exception cref="ArgumentException">The value for <paramref name="passwordExpiryDate"/> is not in UTC format.</exception>
    public UserPrincipal(string sid, string distinguishedName, string accountName, string displayName, string emailAddress, string userPrincipalName, DateTime? passwordExpiryDate, string firstName, string middleName, string lastName, string? phoneNumber, string domainName, string primaryGroupId) : base(sid, distinguishedName, accountName, displayName, emailAddress, primaryGroupId)
    {
        // A null expiry date is allowed; a value must carry Kind Utc, so Local or Unspecified
        // values throw.
        if (passwordExpiryDate.HasValue)
        {
            if (passwordExpiryDate.Value.Kind != DateTimeKind.Utc)
            {
                throw new ArgumentException("The specified date must be in UTC format.", nameof(passwordExpiryDate));
            }
        }

        UserPrincipalName = userPrincipalName;
        PasswordExpiryDate = passwordExpiryDate;
        // UserName always mirrors the account name, not the UPN.
        UserName = accountName;
        FirstName = firstName;
        MiddleName = middleName;
        LastName = lastName;
        PhoneNumber = phoneNumber;

        if (!string.IsNullOrEmpty(userPrincipalName) && userPrincipalName.Contains('@'))
        {
            DomainName = userPrincipalName.Substring(userPrincipalName.IndexOf('@') + 1);
        }
        else
        {
            // Used only when the UPN is empty or has no '@'.
            DomainName = domainName;
        }

        // The custom properties always start empty and are filled in later through their public
        // setters.
        CustomProperty1 = string.Empty;
        CustomProperty2 = string.Empty;
        CustomProperty3 = string.Empty;
    }
    
    /// <summary>
    /// Initializes a new instance of the class.
    /// </summary>
    /// <param name="sid"> The SID. </param>
    /// <param name="distinguishedName"> The distinguished name. </param>
    /// <param name="accountName"> The account name (sAMAccountName attribute). </param>
    /// <param name="displayName"> The display name. </param>
    /// <param name="emailAddress"> The email address. </param>
    /// <param name="userPrincipalName"> The user principal name (UPN). </param>
    /// <param name="passwordExpiryDate"> The password expiry date. </param>
    /// <param name="firstName"> The first name. </param>
    /// <param name="middleName"> The middle name. </param>
    /// <param name="lastName"> The last name. </param>
    /// <param name="phoneNumber"> The phone number. </param>
    /// <param name="domainName"> The domain name. </param>
    /// <param name="primaryGroupId"> The primary group Id. </param>
    /// <exception cref="ArgumentException">The value for <paramref name="passwordExpiryDate"/> is not in UTC format.</exception>
    public UserPrincipal(string sid, string distinguishedName, string accountName, string displayName, string emailAddress, string userPrincipalName, DateTime? passwordExpiryDate, string firstName, string middleName, string lastName, string? phoneNumber, string domainName, string primaryGroupId, string guid) : base(sid, distinguishedName, accountName, displayName, emailAddress, primaryGroupId, guid)
    {
        // Identical to the constructor above except that the GUID is passed on to the base.
        if (passwordExpiryDate.HasValue)
        {
            if (passwordExpiryDate.Value.Kind != DateTimeKind.Utc)
            {
                throw new ArgumentException("The specified date must be in UTC format.", nameof(passwordExpiryDate));
            }
        }

        UserPrincipalName = userPrincipalName;
        PasswordExpiryDate = passwordExpiryDate;
        UserName = accountName;
        FirstName = firstName;
        MiddleName = middleName;
        LastName = lastName;
        PhoneNumber = phoneNumber;

        // Same rule as above: the UPN suffix wins over the domainName argument.
        if (!string.IsNullOrEmpty(userPrincipalName) && userPrincipalName.Contains('@'))
        {
            DomainName = userPrincipalName.Substring(userPrincipalName.IndexOf('@') + 1);
        }
        else
        {
            DomainName = domainName;
        }

        CustomProperty1 = string.Empty;
        CustomProperty2 = string.Empty;
        CustomProperty3 = string.Empty;
    }

    /// <summary>
    /// Gets the user principal name (email).
    /// </summary>
    public string UserPrincipalName
    {
        get => string.IsNullOrEmpty(_userPrincipalName) ? string.Empty : _userPrincipalName;
        private set => _userPrincipalName = value;
    }

    /// <summary>
    /// Gets the password expiry date.
    /// </summary>
    public DateTime? PasswordExpiryDate
    {
        get => _passwordExpiryDate;
        // Public setter, so values set after construction skip the UTC check the constructors
        // apply.
        set => _passwordExpiryDate = value;
    }

    /// <summary>
    /// Gets the first name.
    /// </summary>
    public string FirstName
    {
        get => string.IsNullOrEmpty(_firstName) ? string.Empty : _firstName;
        private set => _firstName = value;
    }

    /// <summary>
    /// Gets the middle name.
    /// </summary>
    public string MiddleName
    {
        get => string.IsNullOrEmpty(_middleName) ? string.Empty : _middleName;
        private set => _middleName = value;
    }

    /// <summary>
    /// Gets the last name.
    /// </summary>
    public string LastName
    {
        get => string.IsNullOrEmpty(_lastName) ? string.Empty : _lastName;
        private set => _lastName = value;
    }
    
    /// <summary>
    /// Gets or sets the domain name.
    /// </summary>
    public string DomainName
    {
        get => string.IsNullOrEmpty(_domainName) ? string.Empty : _domainName;
        // Publicly settable, so it can override the value derived from the UPN.
        set => _domainName = value;
    }

    /// <summary>
    /// Gets the phone number.
    /// </summary>
    public string PhoneNumber
    {
        get => string.IsNullOrEmpty(_phoneNumber) ? string.Empty : _phoneNumber;
        private set => _phoneNumber = value;
    }

    /// <summary>
    /// Gets an extra property. Will typically be an extensionAttribute set in Exchange Server.
    /// </summary>
    public string CustomProperty1
    {
        get => string.IsNullOrEmpty(_customProperty1) ? string.Empty : _customProperty1;
        set => _customProperty1 = value;
    }

    /// <summary>
    /// Gets an extra property. Will typically be an extensionAttribute set in Exchange Server.
    /// </summary>
    public string CustomProperty2
    {
        get => string.IsNullOrEmpty(_customProperty2) ? string.Empty : _customProperty2;
        set => _customProperty2 = value;
    }

    /// <summary>
    /// Gets an extra property. Will typically be an extensionAttribute set in Exchange Server.
    /// </summary>
    public string CustomProperty3
    {
        get => string.IsNullOrEmpty(_customProperty3) ? string.Empty : _customProperty3;
        set => _customProperty3 = value;
    }

    /// <summary>
    /// Gets the username.
    /// </summary>
    public string UserName
    {
        get => string.IsNullOrEmpty(_userName) ? string.Empty : _userName;
        private set => _userName = value;
    }
}
