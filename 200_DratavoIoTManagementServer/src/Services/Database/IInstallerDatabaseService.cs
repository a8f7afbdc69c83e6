using System.Threading.Tasks;
using Dratavo.IoT.ManagementServer.Database.Installer;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.Services.Database
{
    /// <summary>
    /// Reads installer package data and its token, hash and encryption key through an
    /// InstallerDbContext rather than the main ApplicationDbContext.
    /// </summary>
    public interface IInstallerDatabaseService
    {
        /// <summary>
        /// Synchronous, unlike the other members.
        /// </summary>
        InstallerPackage GetLatestInstallerFile(InstallerDbContext context);

        /// <summary>
        /// Returns the token and hash together as one tuple.
        /// </summary>
        Task<(string token, string hash)> GetInstallerFileTokenAndHashAsync(InstallerDbContext context);

        /// <summary>
        /// Returns generated encryption key pair and encrypts private key with master key.
        /// </summary>
        Task<string> GetEncryptionKeyEncryptedBase64Async(InstallerDbContext context);

        /// <summary>
        /// Replaces the stored package token.
        /// </summary>
        Task UpdatePackageTokenAsync(InstallerDbContext context, string token);
    }
}
