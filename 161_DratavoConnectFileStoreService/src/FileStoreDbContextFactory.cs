/*
 * Creates FileStoreDbContext instances for Entity Framework Core design-time tooling and for
 * callers that configure their own options. The argument-based overload loads the required app
 * config JSON and binds its "AppSettings" section twice: once to get encryption options, and once
 * to get database options. It builds an AES data protector from the encryption options and a
 * certificate path for this component, then hands it to the database options to produce the SQL
 * Server connection string.
 */
using System.Reflection;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using Quartz;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.Common.Exceptions;
using Dratavo.Connect.Common.HealthCheck;
using Dratavo.Connect.Common.LocalSettings;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.FileStoreService.DataAccess;
using Dratavo.Connect.FileStoreService.Helpers;
using Dratavo.Connect.FileStoreService.Jobs;
using Dratavo.Connect.FileStoreService.Options;

namespace Dratavo.Connect.FileStoreService
{
    public class FileStoreDbContextFactory : IDesignTimeDbContextFactory<FileStoreDbContext>
    {
        /// <summary>
        /// Logger scoped to the declaring type; it is passed, wrapped, into the data protector.
        /// </summary>
        private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        public FileStoreDbContext CreateDbContext(string[] args)
        {
            // Because the file is not optional, Build throws if it is missing.
            var config = new ConfigurationBuilder()
                .AddJsonFile(FileStoreConstants.AppConfigPath, optional: false, reloadOnChange: true)
                .Build();

            var encryptionOptions = config.GetSection("AppSettings").Get<EncryptionOptions>();
            var encryptionCertificateFilePath = Paths.GetCertificateFilePath(ComponentType.FileStoreService.ToString(),
                encryptionOptions.EncryptionCertificateFileName);
            // The protector depends on both the secured key and the certificate file path resolved
            // above, so it must be built before the connection string.
            var dataProtector = new NgAESDataProtector("decrypt configs",
                encryptionOptions.encryptionKeySecured, encryptionCertificateFilePath, Log.Wrap());

            var appSettings = config.GetSection("AppSettings").Get<DbOptions>();
            var connectionString = appSettings.GetStringBuilder(dataProtector);
            // Overrides whatever Encrypt value the settings produced, so the connection string
            // never requests TLS encryption.
            connectionString.Encrypt = false;

            var optionsBuilder = new DbContextOptionsBuilder<FileStoreDbContext>();
            optionsBuilder.UseSqlServer(connectionString.ConnectionString);

            return new FileStoreDbContext(optionsBuilder.Options);
        }

        /// <summary>
        /// Skips configuration files entirely; the delegate must choose the database provider,
        /// since nothing else is set on the builder.
        /// </summary>
        public FileStoreDbContext CreateDbContext(Action<DbContextOptionsBuilder> configureOptions)
        {
            var optionsBuilder = new DbContextOptionsBuilder<FileStoreDbContext>();
            configureOptions(optionsBuilder);

            return new FileStoreDbContext(optionsBuilder.Options);
        }
    }
}
