using System.Data.Common;
using System.Reflection;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using Microsoft.Extensions.Configuration;
using Serilog;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Encryption;
using Dratavo.IoT.Common.LocalSettings;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.FileStoreService.DataAccess;
using Dratavo.IoT.FileStoreService.Helpers;
using Dratavo.IoT.FileStoreService.Options;
using ILogger = Serilog.ILogger;

namespace Dratavo.IoT.FileStoreService;

/// <summary>
/// Wizard that allows to generate auto migrations.
/// </summary>
public class FileStoreDbContextFactory : IDesignTimeDbContextFactory<FileStoreDbContext>
{
    /// <summary>
    /// Class logger.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

    /// <summary>
    /// Create <see cref="FileStoreDbContext" />.
    /// </summary>
    /// <param name="args">The command line arguments.</param>
    /// <remarks>
    /// Command line arguments are just here to satisfy EFCore.
    /// Run <c>dotnet ef migrations add &lt;MigrationName&gt;</c> to generate a new migration
    /// from within <c>&lt;solution&gt;/services/FileStoreService/DataAccess</c> folder.
    /// </remarks>
    /// <returns>An instance of <see cref=" FileStoreDbContext" />.</returns>
    public FileStoreDbContext CreateDbContext(string[] args)
    {
        // Config file is required; a missing file throws here before any context is built.
        var configuration = new ConfigurationBuilder()
            .AddJsonFile(FileStoreConstants.AppConfigPath, optional: false, reloadOnChange: true)
            .Build();
        var encryptionOptions = configuration.GetSection("AppSettings").Get<EncryptionOptions>()!;

        // Certificate path is resolved by component name, so this factory must run with the file
        // store's certificate available.
        var path = Paths.GetCertificateFilePath(ComponentType.FileStoreService.ToString(), encryptionOptions.EncryptionCertificateFileName);
        // The protector decrypts the encrypted settings; the "decrypt configs" purpose must match
        // what encrypted them or decryption fails.
        var protector = new NgAESDataProtector(protectionSubPurposeString: "decrypt configs", encryptionOptions.encryptionKeySecured, certificatePath: path, Log.Wrap());

        // Both options objects read the same "AppSettings" section.
        var dbOptions = configuration.GetSection("AppSettings").Get<DbOptions>();
        var connectionStringBuilder = dbOptions!.GetStringBuilder(protector);
        // Turns off transport encryption for the SQL connection used by design-time tooling.
        connectionStringBuilder.Encrypt = false;
        var optionsBuilder = new DbContextOptionsBuilder<FileStoreDbContext>();
        optionsBuilder.UseSqlServer(connectionStringBuilder.ConnectionString);
        return new FileStoreDbContext(optionsBuilder.Options);
    }

    /// <summary>
    /// Lets callers supply their own provider setup, bypassing the config file and decryption
    /// entirely.
    /// </summary>
    public FileStoreDbContext CreateDbContext(Action<DbContextOptionsBuilder> configureOptions)
    {
        var optionsBuilder = new DbContextOptionsBuilder<FileStoreDbContext>();
        //by action
        configureOptions(optionsBuilder);
        return new FileStoreDbContext(optionsBuilder.Options);
    }


}
