using Dratavo.IoT.ManagementServer.Database;

namespace Dratavo.IoT.ManagementServer.Services.Encryption;

/// <summary>
/// Both members take the caller's ApplicationDbContext. The key is therefore read and written
/// inside the unit of work the caller owns, and it is looked up by name.
/// </summary>
public interface IEncryptionDatabaseService
{

    /// <summary>
    /// Retrieves the stored data encryption key.
    /// </summary>
    string GetSecuredDataEncryptionKey(ApplicationDbContext context, string name);

    /// <summary>
    /// Stores a new data encryption key in the database.
    /// </summary>
    void AddSecuredDataEncryptionKey(ApplicationDbContext context, string name, string value);
}
