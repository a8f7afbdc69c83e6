/*
 * Declares storage for installer packages, held in an InstallerDbContext and keyed by runtime
 * identifier. Callers fetch the latest package, list available identifiers, read a package's token
 * and SHA-256 hash, read an encrypted key as Base64 text, and set a package's token.
 */
using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.Database.Installer;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.Services.Database;

/// <summary>
/// Database service for <see cref="InstallerPackage"/>.
/// </summary>
public interface IInstallerDatabaseService
{
    InstallerPackage GetLatestInstallerFile(InstallerDbContext context, string runtimeIdentifier);
    Task<List<string>> GetAvailableRuntimeIdentifiersAsync(InstallerDbContext context);
    Task<(string Token, string Sha256Hash)> GetInstallerFileTokenAndHashAsync(InstallerDbContext context, string runtimeIdentifier);
    Task<string> GetEncryptionKeyEncryptedBase64Async(InstallerDbContext context);
    Task UpdatePackageTokenAsync(InstallerDbContext context, RuntimeIdentifier runtime, string token);
}
