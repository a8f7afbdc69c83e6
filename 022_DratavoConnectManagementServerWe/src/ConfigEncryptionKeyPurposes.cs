namespace Dratavo.Connect.ManagementServer.WebEntities;

/// <summary>
/// Starts at 1, so a default of 0 names no key purpose.
/// </summary>
public enum ConfigEncryptionKeyPurposes
{
    /// <summary>
    /// MS's data-at-rest encryption key.
    /// </summary>
    MsEncryptionKey = 1
}
