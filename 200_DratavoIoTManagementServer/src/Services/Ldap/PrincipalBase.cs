namespace Dratavo.IoT.ManagementServer.Services.Ldap;

/// <summary>
/// The getters never return null: a null or empty field reads as an empty string.
/// </summary>
public abstract class PrincipalBase
{
	private string _sid;

	private string _distinguishedName;

	private string _accountName;

	private string _displayName;

	private string _emailAddress;

	private string _primaryGroupId;

	private string _guid;

	/// <summary>
	/// Initializes a new instance of the <see cref="PrincipalBase" /> class.
	/// </summary>
	/// <param name="sid">The sid.</param>
	/// <param name="distinguishedName">The distinguished name.</param>
	/// <param name="accountName">Name of the account.</param>
	/// <param name="displayName">The display name of the user.</param>
	/// <param name="emailAddress">The email address.</param>
	/// <param name="primaryGroupId">The primary group id.</param>
	internal PrincipalBase(string sid, string distinguishedName, string accountName, string displayName, string emailAddress, string primaryGroupId)
	{
		// The SID may be empty but not null, while the distinguished name and account name must
		// also contain non-whitespace characters.
		ArgumentNullException.ThrowIfNull(sid);
		if (string.IsNullOrWhiteSpace(distinguishedName))
		{
			throw new ArgumentException("The value can be neither empty or whitespace-only string nor null.", "distinguishedName");
		}

		if (string.IsNullOrWhiteSpace(accountName))
		{
			throw new ArgumentException("The value can be neither empty or whitespace-only string nor null.", "accountName");
		}

		Sid = sid;
		DistinguishedName = distinguishedName;
		AccountName = accountName;
		// A null display name falls back to the account name, but an empty one does not.
		DisplayName = displayName ?? accountName;
		EmailAddress = emailAddress;
		CustomAttributes = [];
		ExtraInformation = [];
		// The primary group id is stored as given and reads as empty when null.
		PrimaryGroupId = primaryGroupId;
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="PrincipalBase" /> class.
	/// </summary>
	/// <param name="sid">The sid.</param>
	/// <param name="distinguishedName">The distinguished name.</param>
	/// <param name="accountName">Name of the account.</param>
	/// <param name="displayName">The display name of the user.</param>
	/// <param name="emailAddress">The email address.</param>
	/// <param name="primaryGroupId">The primary group id.</param>
	/// <param name="guid">The guid of the object in Active Directory</param>
	internal PrincipalBase(string sid, string distinguishedName, string accountName, string displayName, string emailAddress, string primaryGroupId, string guid)
	{
		// This overload differs only in also setting Guid.
		ArgumentNullException.ThrowIfNull(sid);
		if (string.IsNullOrWhiteSpace(distinguishedName))
		{
			throw new ArgumentException("The value can be neither empty or whitespace-only string nor null.", "distinguishedName");
		}

		if (string.IsNullOrWhiteSpace(accountName))
		{
			throw new ArgumentException("The value can be neither empty or whitespace-only string nor null.", "accountName");
		}
		// A null guid becomes the all-zero Guid string, while an empty one reads as empty. Without
		// this overload Guid also reads as empty.
		Guid = guid ?? System.Guid.Empty.ToString();
		Sid = sid;
		DistinguishedName = distinguishedName;
		AccountName = accountName;
		DisplayName = displayName ?? accountName;
		EmailAddress = emailAddress;
		CustomAttributes = [];
		ExtraInformation = [];
		PrimaryGroupId = primaryGroupId;
	}

	/// <summary>
	/// Gets the primary group id.
	/// </summary>
	public string PrimaryGroupId
	{
		get
		{
			if (string.IsNullOrEmpty(_primaryGroupId))
			{
				return string.Empty;
			}
			return _primaryGroupId;
		}
		private set
		{
			_primaryGroupId = value;
		}
	}

	/// <summary>
	/// Gets the objectGUID of the object in Active Directory
	/// </summary>
	public string Guid
	{
		get
		{
			if (string.IsNullOrEmpty(_guid))
			{
				return string.Empty;
			}
			return _guid;
		}
		private set
		{
			_guid = value;
		}
	}

	/// <summary>
	/// Gets the sid.
	/// </summary>
	public string Sid
	{
		get
		{
			if (string.IsNullOrEmpty(_sid))
			{
				return string.Empty;
			}
			return _sid;
		}
		private set
		{
			_sid = value;
		}
	}

	/// <summary>
	/// Gets the distinguished name.
	/// </summary>
	public string DistinguishedName
	{
		get
		{
			if (string.IsNullOrEmpty(_distinguishedName))
			{
				return string.Empty;
			}
			return _distinguishedName;
		}
		private set
		{
			_distinguishedName = value;
		}
	}

	/// <summary>
	/// Gets the name of the account.
	/// </summary>
	public string AccountName
	{
		get
		{
			if (string.IsNullOrEmpty(_accountName))
			{
				return string.Empty;
			}
			return _accountName;
		}
		private set
		{
			_accountName = value;
		}
	}

	/// <summary>
	/// Gets the display name of the user.
	/// </summary>
	public string DisplayName
	{
		get
		{
			if (string.IsNullOrEmpty(_displayName))
			{
				return string.Empty;
			}
			return _displayName;
		}
		private set
		{
			_displayName = value;
		}
	}

	/// <summary>
	/// Gets the email address.
	/// </summary>
	public string EmailAddress
	{
		get
		{
			if (string.IsNullOrEmpty(_emailAddress))
			{
				return string.Empty;
			}
			return _emailAddress;
		}
		private set
		{
			_emailAddress = value;
		}
	}

	/// <summary>
	/// Gets the custom attributes.
	/// </summary>
	public Dictionary<string, string> CustomAttributes { get; private set; }

	/// <summary>
	/// Gets any extra information.
	/// </summary>
	public Dictionary<string, object> ExtraInformation { get; private set; }

	/// <summary>
	/// Returns a <see cref="String" /> that represents this instance.
	/// </summary>
	/// <returns>
	/// A <see cref="System.String" /> that represents this instance.
	/// </returns>
	public override string ToString()
	{
		return DisplayName;
	}
}
