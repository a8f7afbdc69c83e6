/*
 * Queries installer packages and the stored data-encryption key through an InstallerDbContext
 * supplied by the caller. Packages are looked up by runtime identifier string, and
 * GetLatestInstallerFile is synchronous and takes the first match with no ordering. The
 * token-and-hash lookup reads only those two columns and returns a default tuple, with both
 * strings null, when no package matches. The key lookup uses a fixed row name.
 * UpdatePackageTokenAsync writes with ExecuteUpdateAsync, which runs as a single database
 * statement outside change tracking, so no SaveChanges is needed and already tracked entities are
 * not refreshed.
 */
using System.Security.Cryptography;
using Microsoft.EntityFrameworkCore;
using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.Database.Installer;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Database;

namespace Dratavo.Connect.ManagementServer.Services.Database
{
    /// <summary>
    /// Holds no state of its own; every method works on the context it is given.
    /// </summary>
    public class InstallerDatabaseService : IInstallerDatabaseService
    {
        /// <inheritdoc/>
        public InstallerPackage? GetLatestInstallerFile(InstallerDbContext context, string runtimeIdentifier)
            => context.InstallerPackages
                .FirstOrDefault(x => x.RuntimeIdentifier == runtimeIdentifier);

        /// <inheritdoc/>
        public async Task<List<string>> GetAvailableRuntimeIdentifiersAsync(InstallerDbContext context)
            => await context.InstallerPackages
                .Select(p => p.RuntimeIdentifier)
                .Distinct()
                .ToListAsync();

        /// <inheritdoc/>
        public async Task<(string Token, string Sha256Hash)> GetInstallerFileTokenAndHashAsync(InstallerDbContext context, string runtimeIdentifier)
            => (await context.InstallerPackages.Where(x => x.RuntimeIdentifier == runtimeIdentifier)
                .Select(x => new { x.Token, x.Sha256Hash })
                .FirstOrDefaultAsync())
                is { } result
                    ? (result.Token, result.Sha256Hash)
                    : default;

        /// <summary>
        /// Returns null when no key row with this
        /// name exists.
        /// </summary>
        public async Task<string?> GetEncryptionKeyEncryptedBase64Async(InstallerDbContext context)
            => (await context.DataEncryptionKeys.FirstOrDefaultAsync(p => p.Name == "I_DEK"))?.Value;

        /// <inheritdoc/>
        public async Task UpdatePackageTokenAsync(InstallerDbContext context, RuntimeIdentifier runtime, string token)
            => await context.InstallerPackages.Where(x => x.RuntimeIdentifier == runtime.Value)
                .ExecuteUpdateAsync(s => s.SetProperty(p=>p.Token, token));
    }
}
