using System;
using System.Collections.Generic;

namespace Dratavo.IoT.Directories.Models;

/// <summary>
/// A base class for a user, group, application, device or contact in a directory store.
/// </summary>
public abstract class PrincipalBase
{
    private string? _sid;
    private string? _distinguishedName;
    private string? _accountName;
    private string? _displayName;
    private string? _emailAddress;

    private string? _primaryGroupId;
    private string? _guid;

    /// <summary>
    /// A null SID throws, but an empty SID is accepted; distinguished name and account name must be
    /// non-blank.
    /// </summary>
    internal PrincipalBase(string sid, string distinguishedName, string accountName, string displayName, string emailAddress, string primaryGroupId)
    {
        if (sid == null)
        {
            throw new ArgumentNullException(nameof(sid));
        }

        if (string.IsNullOrWhiteSpace(distinguishedName))
        {
            throw new ArgumentException("The value can be neither empty or whitespace-only string nor null.", nameof(distinguishedName));
        }

        if (string.IsNullOrWhiteSpace(accountName))
        {
            throw new ArgumentException("The value can be neither empty or whitespace-only string nor null.", nameof(accountName));
        }

        Sid = sid;
        DistinguishedName = distinguishedName;
        AccountName = accountName;
        // Only null falls back to the account name; an empty display name is kept and reads back
        // as empty.
        DisplayName = displayName ?? accountName;
        EmailAddress = emailAddress;
        CustomAttributes = [];
        ExtraInformation = [];
        PrimaryGroupId = primaryGroupId;
    }
    
    /// <summary>
    /// Same checks as the constructor above, plus a GUID; a null GUID is stored as the all-zero
    /// GUID text.
    /// </summary>
    internal PrincipalBase(string sid, string distinguishedName, string accountName, string displayName, string emailAddress, string primaryGroupId, string guid)
    {
        if (sid == null)
        {
            throw new ArgumentNullException(nameof(sid));
        }

        if (string.IsNullOrWhiteSpace(distinguishedName))
        {
            throw new ArgumentException("The value can be neither empty or whitespace-only string nor null.", nameof(distinguishedName));
        }

        if (string.IsNullOrWhiteSpace(accountName))
        {
            throw new ArgumentException("The value can be neither empty or whitespace-only string nor null.", nameof(accountName));
        }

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
    /// Gets the PrimaryGroupId.
    /// </summary>
    public string PrimaryGroupId
    {
        // Every string getter here maps a null backing field to empty, so callers never receive
        // null.
        get => string.IsNullOrEmpty(_primaryGroupId) ? string.Empty : _primaryGroupId;
        private set => _primaryGroupId = value;
    }

    /// <summary>
    /// Gets the Guid.
    /// </summary>
    public string Guid
    {
        get => string.IsNullOrEmpty(_guid) ? string.Empty : _guid;
        private set => _guid = value;
    }

    /// <summary>
    /// Gets the SID.
    /// </summary>
    public string Sid
    {
        get => string.IsNullOrEmpty(_sid) ? string.Empty : _sid;
        private set => _sid = value;
    }

    /// <summary>
    /// Gets the distinguished name.
    /// </summary>
    public string DistinguishedName
    {
        get => string.IsNullOrEmpty(_distinguishedName) ? string.Empty : _distinguishedName;
        private set => _distinguishedName = value;
    }

    /// <summary>
    /// Gets the account name.
    /// </summary>
    public string AccountName
    {
        get => string.IsNullOrEmpty(_accountName) ? string.Empty : _accountName;
        private set => _accountName = value;
    }

    /// <summary>
    /// Gets the display name.
    /// </summary>
    public string DisplayName
    {
        get => string.IsNullOrEmpty(_displayName) ? string.Empty : _displayName;
        private set => _displayName = value;
    }

    /// <summary>
    /// Gets the email address.
    /// </summary>
    public string EmailAddress
    {
        get => string.IsNullOrEmpty(_emailAddress) ? string.Empty : _emailAddress;
        private set => _emailAddress = value;
    }

    /// <summary>
    /// Gets extra custom attributes that have been set on the principal belonging to the SID.
    /// This will typically include extensionAttributedef fields, custom fields, etc.
    /// </summary>
    public Dictionary<string, string> CustomAttributes { get; private set; }

    /// <summary>
    /// Gets extra bonus information about the principal, from every AD that was queried. This will usually contain properties that were not
    /// natively parsed by the UserPrincipal/GroupPrincipal.
    /// </summary>
    public Dictionary<string, object> ExtraInformation { get; private set; }

    /// <summary>
    /// Gets the display name of this instance.
    /// </summary>
    public override string ToString()
    {
        // Falls back to the account name only when the display name was passed as null.
        return DisplayName;
    }
}
