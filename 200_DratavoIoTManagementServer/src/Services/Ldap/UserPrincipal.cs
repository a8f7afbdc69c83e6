/*
 * Represents a directory user by adding user-specific fields to PrincipalBase. Both constructors
 * validate the password expiry date, copy the name fields, take the domain from the user principal
 * name when it has one, and clear the three custom properties. They differ only in whether a GUID
 * reaches the base. The string getters turn a null or empty backing value into string.Empty, so
 * callers never read null from them.
 */
namespace Dratavo.IoT.ManagementServer.Services.Ldap;

public sealed class UserPrincipal : PrincipalBase
{
	private string _userPrincipalName;

	private string _firstName;

	private string _middleName;

	private string _lastName;

	private string _domainName;

	private string _phoneNumber;

	private string _customProperty1;

	private string _customProperty2;

	private string _customProperty3;

	private string _userName;

	private DateTime? _passwordExpiryDate;

	/// <summary>
	/// Calls the base constructor without a GUID, so Guid on the result reads as an empty string.
	/// The base checks run first: a null sid or a blank distinguished or account name throws before
	/// this body starts.
	/// </summary>
	public UserPrincipal(string sid, string distinguishedName, string accountName, string displayName, string emailAddress, string userPrincipalName, DateTime? passwordExpiryDate, string firstName, string middleName, string lastName, string phoneNumber, string domainName, string primaryGroupId)
		: base(sid, distinguishedName, accountName, displayName, emailAddress, primaryGroupId)
	{
		// A non-null expiry date must have DateTimeKind.Utc, so Local and Unspecified both throw;
		// null is accepted.
		if (passwordExpiryDate.HasValue && passwordExpiryDate.Value.Kind != DateTimeKind.Utc)
		{
			throw new ArgumentException("The specified date must be in UTC format.", "passwordExpiryDate");
		}

		UserPrincipalName = userPrincipalName;
		PasswordExpiryDate = passwordExpiryDate;
		// UserName is set only here, and always to the account name.
		UserName = accountName;
		FirstName = firstName;
		MiddleName = middleName;
		LastName = lastName;
		PhoneNumber = phoneNumber;

		// The domain is the text after the first '@' in the user principal name, so "x@y" gives
		// "y" and "x@y@z" gives "y@z". Without an '@', the domainName argument is used, and a null
		// one reads back as empty.
		if (!string.IsNullOrEmpty(userPrincipalName) && userPrincipalName.Contains("@"))
		{
			DomainName = userPrincipalName.Substring(userPrincipalName.IndexOf('@') + 1);
		}
		else
		{
			DomainName = domainName;
		}

		// The custom properties start empty and can be filled later through their public setters.
		CustomProperty1 = string.Empty;
		CustomProperty2 = string.Empty;
		CustomProperty3 = string.Empty;
	}

	/// <summary>
	/// Same as the constructor above, except that guid goes to the base, which replaces a null guid
	/// with the text of Guid.Empty.
	/// </summary>
	public UserPrincipal(string sid, string distinguishedName, string accountName, string displayName, string emailAddress, string userPrincipalName, DateTime? passwordExpiryDate, string firstName, string middleName, string lastName, string phoneNumber, string domainName, string primaryGroupId, string guid)
		: base(sid, distinguishedName, accountName, displayName, emailAddress, primaryGroupId, guid)
	{
		if (passwordExpiryDate.HasValue && passwordExpiryDate.Value.Kind != DateTimeKind.Utc)
		{
			throw new ArgumentException("The specified date must be in UTC format.", nameof(passwordExpiryDate));
		}

		UserPrincipalName = userPrincipalName;
		PasswordExpiryDate = passwordExpiryDate;
		UserName = accountName;
		FirstName = firstName;
		MiddleName = middleName;
		LastName = lastName;
		PhoneNumber = phoneNumber;

		if (!string.IsNullOrEmpty(userPrincipalName) && userPrincipalName.Contains("@"))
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
	/// Gets the user principal name.
	/// </summary>
	public string UserPrincipalName
	{
		get
		{
			// Null and empty backing values both read back as string.Empty; the other string
			// properties here follow the same pattern.
			if (string.IsNullOrEmpty(_userPrincipalName))
			{
				return string.Empty;
			}
			return _userPrincipalName;
		}
		private set
		{
			_userPrincipalName = value;
		}
	}

	/// <summary>
	/// Gets the password expiry date.
	/// </summary>
	public DateTime? PasswordExpiryDate
	{
		get
		{
			// Returned as stored, so the value may be null.
			return _passwordExpiryDate;
		}
		set
		{
			_passwordExpiryDate = value;
		}
	}

	/// <summary>
	/// Gets the first name of the user.
	/// </summary>
	public string FirstName
	{
		get
		{
			if (string.IsNullOrEmpty(_firstName))
			{
				return string.Empty;
			}
			return _firstName;
		}
		private set
		{
			_firstName = value;
		}
	}

	/// <summary>
	/// Gets the middle name of the user.
	/// </summary>
	public string MiddleName
	{
		get
		{
			if (string.IsNullOrEmpty(_middleName))
			{
				return string.Empty;
			}
			return _middleName;
		}
		private set
		{
			_middleName = value;
		}
	}

	/// <summary>
	/// Gets the last name of the user.
	/// </summary>
	public string LastName
	{
		get
		{
			if (string.IsNullOrEmpty(_lastName))
			{
				return string.Empty;
			}
			return _lastName;
		}
		private set
		{
			_lastName = value;
		}
	}

	/// <summary>
	/// Gets or sets the domain name.
	/// </summary>
	public string DomainName
	{
		get
		{
			if (string.IsNullOrEmpty(_domainName))
			{
				return string.Empty;
			}
			return _domainName;
		}
		// Unlike most properties here, this setter is public, so code outside the class can
		// replace the derived domain.
		set
		{
			_domainName = value;
		}
	}

	/// <summary>
	/// Gets the phone number of the user.
	/// </summary>
	public string PhoneNumber
	{
		get
		{
			if (string.IsNullOrEmpty(_phoneNumber))
			{
				return string.Empty;
			}
			return _phoneNumber;
		}
		private set
		{
			_phoneNumber = value;
		}
	}

	/// <summary>
	/// Gets or sets the custom property1.
	/// </summary>
	public string CustomProperty1
	{
		get
		{
			if (string.IsNullOrEmpty(_customProperty1))
			{
				return string.Empty;
			}
			return _customProperty1;
		}
		set
		{
			_customProperty1 = value;
		}
	}

	/// <summary>
	/// Gets or sets the custom property2.
	/// </summary>
	public string CustomProperty2
	{
		get
		{
			if (string.IsNullOrEmpty(_customProperty2))
			{
				return string.Empty;
			}
			return _customProperty2;
		}
		set
		{
			_customProperty2 = value;
		}
	}

	/// <summary>
	/// Gets or sets the custom property3.
	/// </summary>
	public string CustomProperty3
	{
		get
		{
			if (string.IsNullOrEmpty(_customProperty3))
			{
				return string.Empty;
			}
			return _customProperty3;
		}
		set
		{
			_customProperty3 = value;
		}
	}

	/// <summary>
	/// Gets the user name of the user.
	/// </summary>
	public string UserName
	{
		get
		{
			if (string.IsNullOrEmpty(_userName))
			{
				return string.Empty;
			}
			return _userName;
		}
		private set
		{
			_userName = value;
		}
	}
}
