namespace Dratavo.DirectoryServices.Model;

/// <summary>
/// The type of LDAP provider to use.
/// </summary>
public enum ContextProviderType
{
    /// <summary>
    /// The provider type is unspecified.
    /// </summary>
    Undefined = 0,

    /// <summary>
    /// Active directory provider
    /// </summary>
    ActiveDirectory = 1,

    /// <summary>
    /// Open directory provider
    /// </summary>
    OpenDirectory = 2,

    /// <summary>
    /// Domino provider
    /// </summary>
    Domino = 3,

    /// <summary>
    /// AAD provider
    /// </summary>
    AzureActiveDirectory = 4
}
