/*
 * Reads and adds named secured-data encryption keys, stored as strings, through a database context
 * supplied by the caller.
 */
using Dratavo.Connect.ManagementServer.Database;

namespace Dratavo.Connect.ManagementServer.Services.Encryption;

public interface IEncryptionDatabaseService
{
    /// <inheritdoc cref="ApplicationDatabasePermission.SecuredDataEncryptionKey.Read">
    string GetSecuredDataEncryptionKey(ApplicationDbContext context, string name);

    /// <inheritdoc cref="ApplicationDatabasePermission.SecuredDataEncryptionKey.Add">
    void AddSecuredDataEncryptionKey(ApplicationDbContext context, string name, string value);
}
