/*
 * Reads installer package data and a named encryption key, and rewrites package tokens, all
 * through an InstallerDbContext passed in by the caller, who owns its lifetime. Each read takes
 * the first matching row with no ordering applied.
 */
using Microsoft.EntityFrameworkCore;
using Dratavo.IoT.ManagementServer.Database.Installer;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.Services.Database;

public class InstallerDatabaseService : IInstallerDatabaseService
{
    public InstallerPackage? GetLatestInstallerFile(InstallerDbContext context)
    {
        return context.InstallerPackages.FirstOrDefault();
    }

    public async Task<(string? Token, string? Sha256Hash)> GetInstallerFileTokenAndHashAsync(InstallerDbContext context)
    {
        var result =await context.InstallerPackages.Select(x => new
        {
            Token = x.Token,
            Sha256Hash = x.Sha256Hash
        }).FirstOrDefaultAsync();
        
        // When no package row exists, result is null and both tuple members come back null.
        return (result?.Token, result?.Sha256Hash);
    }

    public async Task<string> GetEncryptionKeyEncryptedBase64Async(InstallerDbContext context)
    {
        // If no key is named "I_DEK", FirstOrDefaultAsync yields null and reading Value throws.
        return (await context.DataEncryptionKeys.FirstOrDefaultAsync(p => p.Name == "I_DEK")).Value;
    }

    public async Task UpdatePackageTokenAsync(InstallerDbContext context, string token)
    {
        var result = context.InstallerPackages;
        // Every package row gets the same token; the tracked edits are persisted together by the
        // single save below.
        foreach (var file in result)
        {
            file.Token = token;
        }
        await context.SaveChangesAsync();
    }
}
