namespace Dratavo.DirectoryServices.Model;

/// <summary>
/// LDAP encryption types that can be used
/// when accessing the directory server.
/// </summary>
public enum EncryptionType
{
    /// <summary>
    ///     No encryption is used.
    /// </summary>
    None = 0,

    /// <summary>
    ///     Secure Sockets Layer is used for encrypting of the communication.
    /// </summary>
    Ssl = 1
}
