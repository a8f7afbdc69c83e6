/*
 * Checks that a caller waiting for one runtime's installer upload gets that upload's result even
 * when it was queued behind another runtime's upload. A shared SQLite memory database holds a
 * Windows and a Linux package. The fake file store holds back its answer for the Windows package
 * until the test releases it, so the Linux upload and the Linux wait both start while the Windows
 * upload is still under way. Only after both are started is the Windows answer given, and the
 * Linux wait must report true.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Definitions.FileStoreModels;
using Dratavo.Connect.ManagementServer.Database.Installer;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.FileStore;
using Dratavo.Connect.ManagementServer.Services.Installer;
using Xunit;
using static Dratavo.Connect.ManagementServer.Tests.DataReportingAccessControlTests;

namespace Dratavo.Connect.ManagementServer.Tests;

public class InstallerServiceTests
{
    /// <summary>
    /// Installer contexts over one shared SQLite memory database, each on its own connection.
    /// </summary>
    private sealed class SqliteInstallerDbContexts : IInstallerDbContextFactory, IDisposable
    {
        /// <summary>
        /// The Guid gives each instance its own database, and Cache=Shared lets every connection
        /// with this string open that same database.
        /// </summary>
        private readonly string connectionString = $"DataSource=installer{Guid.NewGuid():N};Mode=Memory;Cache=Shared";
        /// <summary>
        /// An SQLite memory database disappears when its last connection closes, so this connection
        /// keeps schema and rows alive between contexts until Dispose.
        /// </summary>
        private readonly SqliteConnection keepAlive;

        public SqliteInstallerDbContexts()
        {
            keepAlive = new SqliteConnection(connectionString);
            keepAlive.Open();
        }

        /// <summary>
        /// Each context opens its own connection to the shared database.
        /// </summary>
        public InstallerDbContext CreateNewInstallerDbContext() =>
            new(new DbContextOptionsBuilder<InstallerDbContext>().UseSqlite(connectionString).Options);

        public void Dispose() => keepAlive.Dispose();
    }

    [Fact]
    public async Task AWaiterForARuntimeWhoseUploadIsQueuedGetsThatUploadsResult()
    {
        using var contexts = new SqliteInstallerDbContexts();
        await using (var context = contexts.CreateNewInstallerDbContext())
        {
            // The schema and packages persist after this context is disposed because keepAlive
            // stays open.
            context.Database.EnsureCreated();
            context.InstallerPackages.AddRange(
                new InstallerPackage { File = [1], Version = "1", Sha256Hash = "win-hash", Token = "win-token", RuntimeIdentifier = "win-x64" },
                new InstallerPackage { File = [2], Version = "1", Sha256Hash = "linux-hash", Token = "linux-token", RuntimeIdentifier = "linux-x64" });
            context.SaveChanges();
        }

        // The file store answers for the Windows package only when the test lets it, so that
        // upload holds the installer lock meanwhile.
        var winAsked = new TaskCompletionSource();
        var winAnswer = new TaskCompletionSource<FileStoreType>();
        var fileStore = Fake<IFileStoreClient>.Create((method, args) =>
        {
            switch (method.Name)
            {
                // The Windows lookup signals that it was reached and returns a task that completes
                // only when the test sets winAnswer.
                case nameof(IFileStoreClient.GetFileInfoByTokenAsync) when (string)args[0]! == "win-token":
                    winAsked.SetResult();
                    return winAnswer.Task;
                case nameof(IFileStoreClient.GetFileInfoByTokenAsync):
                    // The Linux lookup answers at once with the token and hash stored for the
                    // Linux package.
                    return Task.FromResult(new FileStoreType { Token = "linux-token", Sha256Hash = "linux-hash" });
                default:
                    throw new NotSupportedException(method.Name);
            }
        });
        var service = new InstallerService(contexts, new InstallerDatabaseService(), fileStore, null!);

        // Not awaited, so this upload stays pending on the Windows answer.
        var winUpload = service.UploadAndGetNewInstallerFileAsync(RuntimeIdentifier.WinX64);
        // Makes sure the Windows upload has reached the file store before the Linux calls start.
        await winAsked.Task;
        var linuxUpload = service.UploadAndGetNewInstallerFileAsync(RuntimeIdentifier.LinuxX64);
        var linuxWait = service.WaitForPackageUploadToFileStoreToCompleteAsync(RuntimeIdentifier.LinuxX64);
        // Released only after the Linux upload and wait have both started.
        winAnswer.SetResult(new FileStoreType { Token = "win-token", Sha256Hash = "win-hash" });
        await winUpload;
        await linuxUpload;

        Assert.True(await linuxWait);
    }
}
