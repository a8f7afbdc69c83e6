/*
 * Declares read-only system configuration views: encryption keys and database configuration need
 * no context, while certificates and the overall system configuration take an ApplicationDbContext
 * and are asynchronous.
 */
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.ManagementServer.Services;

public interface ISystemConfigurationService
{
    IEnumerable<ConfigEncryptionKeyView> GetEncryptionKeys();
    Task<IEnumerable<ConfigCertificateView>> GetCertificatesAsync(ApplicationDbContext context);
    IEnumerable<ConfigDatabaseView> GetDatabaseConfiguration();
    Task<ConfigSystemView> GetSystemConfigurationAsync(ApplicationDbContext context);
}
