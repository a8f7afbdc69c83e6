/*
 * Declares four configuration queries: encryption keys, certificates, system settings and database
 * settings. Only the certificate and system queries take a database context and run
 * asynchronously.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services;

public interface ISystemConfigurationService
{
    IEnumerable<ConfigEncryptionKeyView> GetEncryptionKeys();

    Task<IEnumerable<ConfigCertificateView>> GetCertificatesAsync(ApplicationDbContext context);

    Task<ConfigSystemView> GetSystemConfigurationAsync(ApplicationDbContext context);

    IEnumerable<ConfigDatabaseView> GetDatabaseConfiguration();
}
