namespace Dratavo.TelnoNex.DraveNia.AndroidWork;

/// <summary>
///     Android Enterprise Managed Google Domain verification type. Used to distinguish between managed google domain and 
///     managed google domain without corporate identifier.
/// </summary>
public enum ManagedGoogleDomainType
{
    /// <summary>
    /// Values are implicit: Unspecified is zero, and inserting a member before the others shifts
    /// every later number.
    /// </summary>
    Unspecified,
    TypeDomain,
    TypeTeam
}
