/*
 * Declares a contract for reading all application config entries, the file store configuration and
 * the MS FQDN, and for upserting one key-value entry.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Services.FileStore;

namespace Dratavo.IoT.ManagementServer.Services
{
    public interface IApplicationConfigService
    {
        Task<List<ApplicationConfig>> GetAllConfigsAsync();

        Task<FileStoreConfiguration> GetFileStoreConfigurationAsync();

        Task<string> GetMsFqdnAsync();

        /// <summary>
        /// This is the only member that takes a caller's ApplicationDbContext; the read methods
        /// take no context.
        /// </summary>
        Task UpsertConfigAsync(ApplicationDbContext context, string key, string value);
    }
}
