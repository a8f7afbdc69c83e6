/*
 * Declares asynchronous access to application configuration: reading all entries and specific
 * settings, and writing one key-value pair through a database context supplied by the caller.
 */
using Microsoft.Extensions.Options;
using System.Collections.Generic;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.Services.FileStore;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services;

public interface IApplicationConfigService
{
    Task<List<ApplicationConfig>> GetAllConfigsAsync();

    Task<FileStoreConfiguration> GetFileStoreConfigurationAsync();

    Task<string> GetMsFqdnAsync();

    Task UpsertConfigAsync(ApplicationDbContext context, string key, string value);
}
