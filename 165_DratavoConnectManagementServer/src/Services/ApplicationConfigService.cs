/*
 * Reads and writes the key/value application configuration rows and the product FQDN through a
 * database context factory. Each read opens and disposes its own context and queries without
 * change tracking. The file store settings are assembled from three specific keys and are returned
 * only when all three are present. Upserts instead use a context supplied by the caller and save
 * it immediately.
 */
using Microsoft.EntityFrameworkCore;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.FileStore;

namespace Dratavo.Connect.ManagementServer.Services
{
    public class ApplicationConfigService : IApplicationConfigService
    {
        private IMsDbContextFactory MsDbContextFactory { get; }
        /// <summary>
        /// These are the only keys GetFileStoreConfigurationAsync loads, filtered on the database
        /// side by the Contains check.
        /// </summary>
        private static readonly string[] FsConfigParamKeys =
        {
            "fileStoreBaseUrl",
            "fileStorePortHttps",
            "fileStorePortHttp"
        };


        public ApplicationConfigService(IMsDbContextFactory msDbContextFactory)
        {
            MsDbContextFactory = msDbContextFactory;
        }

        public async Task<List<ApplicationConfig>> GetAllConfigsAsync()
        {
            using var context = MsDbContextFactory.CreateNewApplicationDbContext();
            return await context.ApplicationConfigs.AsNoTracking().ToListAsync().ConfigureAwait(false);
        }

        public async Task<string> GetMsFqdnAsync()
        {
            using var context = MsDbContextFactory.CreateNewApplicationDbContext();
            // With no ordering, this takes the Fqdn of whichever product row comes back first, or
            // null when the table is empty.
            return await context.ProductInformation.Select(p => p.Fqdn).FirstOrDefaultAsync().ConfigureAwait(false);
        }

        public async Task<FileStoreConfiguration> GetFileStoreConfigurationAsync()
        {
            using var context = MsDbContextFactory.CreateNewApplicationDbContext();
            var applicationConfigDictionary = await context.ApplicationConfigs
                .AsNoTracking()
                .Where(x => FsConfigParamKeys.Contains(x.Key))
                .ToDictionaryAsync(k => k.Key, v => v.Value)
                .ConfigureAwait(false);
            
            // Both values are pre-initialised because short-circuiting may skip their out
            // assignments, and C# requires definite assignment.
            string fsPortHttps = null;
            string fsPortHttp = null;
            if (!applicationConfigDictionary.TryGetValue("fileStoreBaseUrl", out var baseUrl)
                || !applicationConfigDictionary.TryGetValue("fileStorePortHttps", out fsPortHttps)
                || !applicationConfigDictionary.TryGetValue("fileStorePortHttp", out fsPortHttp))
            {
                // If any one of the three keys is missing, the result is null, so callers must
                // handle a null configuration.
                return null;
            }

            return new FileStoreConfiguration(baseUrl, fsPortHttps, fsPortHttp);
        }

        /// <summary>
        /// The caller owns the context. The row is queried with tracking so that changing Value is
        /// persisted, and SaveChangesAsync also commits any other pending changes in that context.
        /// </summary>
        public async Task UpsertConfigAsync(ApplicationDbContext context, string key, string value)
        {
            var config = await context.ApplicationConfigs
                .FirstOrDefaultAsync(x => x.Key == key)
                .ConfigureAwait(false);

            if (config is null)
            {
                config = new ApplicationConfig { Key = key };
                context.ApplicationConfigs.Add(config);
            }

            // Setting Value after the optional Add means both new and existing rows receive it in
            // a single save.
            config.Value = value;
            await context.SaveChangesAsync().ConfigureAwait(false);
        }
    }
}
