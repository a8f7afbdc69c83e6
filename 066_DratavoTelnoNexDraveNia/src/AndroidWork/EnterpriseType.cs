namespace Dratavo.TelnoNex.DraveNia.AndroidWork;

/// <summary>
///     Android Enterprise Business type.
/// </summary>
public enum EnterpriseType
{
    /// <summary>
    /// Zero is the default when no type is set, so an unset field reads as Unspecified.
    /// </summary>
    Unspecified = 0,
    ManagedGoogleDomain = 1,
    ManagedGooglePlayAccountsEnterprise = 2,
}
