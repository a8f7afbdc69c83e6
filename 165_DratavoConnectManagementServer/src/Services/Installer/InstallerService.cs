/*
 * Keeps a file-store copy of each runtime's portable installer in step with the installer
 * database, and exposes the related table size and the decrypted installer encryption key.
 * UploadInstallerFilesAsync reads the runtime identifiers and hands each one to
 * UploadAndGetNewInstallerFileAsync. That method compares the database hash with the stored file's
 * hash and re-uploads only on a mismatch. It then verifies the new copy, deletes the old one and
 * saves the new token. One semaphore runs these checks one at a time across all runtimes. A
 * per-runtime completion source lets WaitForPackageUploadToFileStoreToCompleteAsync await the
 * latest attempt's outcome.
 */
using System.Collections.Concurrent;
using System.Reflection;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Definitions.FileStoreModels;
using Dratavo.Connect.Common.Databases;
using Dratavo.Connect.Common.Diagnostics;
using Dratavo.Connect.ManagementServer.Database.Installer;
using Dratavo.Connect.ManagementServer.Services.Encryption;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.FileStore;
using static Dratavo.Connect.Common.SQLHelper;

namespace Dratavo.Connect.ManagementServer.Services.Installer;

public class InstallerService(IInstallerDbContextFactory installerDbContextFactory, IInstallerDatabaseService installerDatabaseService, IFileStoreClient fileStoreClient, IEncryptionService encryptionService) : IInstallerService
{
    /// <summary>
    /// Logger tagged with InstallerService as its source context.
    /// </summary>
    private static readonly ILogger Log = global::Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);
    private static readonly string InstallerPackageFileName = "PortableInstaller_{0}.dat";
    private readonly SemaphoreSlim InstallerFileLock = new(1, 1);
    /// <summary>
    /// Holds the latest attempt per runtime; each call overwrites the entry and this class never
    /// removes one. A result of true means the file was already current or was uploaded and
    /// recorded; false means any failure.
    /// </summary>
    private ConcurrentDictionary<RuntimeIdentifier, TaskCompletionSource<bool>> PackageUploadToFileStoreCompleteByRuntime = new();
    private IInstallerDbContextFactory InstallerDbContextFactory { get; set; } = installerDbContextFactory;
    private IInstallerDatabaseService InstallerDatabaseService { get; set; } = installerDatabaseService;
    private IFileStoreClient FileStoreClient { get; set; } = fileStoreClient;
    private IEncryptionService EncryptionService { get; set; } = encryptionService;

    public async Task UploadInstallerFilesAsync()
    {
        try
        {
            // One context serves only the runtime listing; each runtime then opens its own context
            // through the public overload.
            await using var context = InstallerDbContextFactory.CreateNewInstallerDbContext();
            var availableRuntimeIdentifiers = await InstallerDatabaseService.GetAvailableRuntimeIdentifiersAsync(context);

            // With the shared lock, the second worker only queues on the semaphore, but its
            // completion source is already registered so waiters see the queued attempt. Failures
            // inside an attempt are logged there and return null, so they do not stop the loop.
            await Parallel.ForEachAsync(availableRuntimeIdentifiers, new ParallelOptions { MaxDegreeOfParallelism = 2 }, async (runtime, _) =>
            {
                await UploadAndGetNewInstallerFileAsync(RuntimeIdentifier.ParseSafely(runtime));
            });
        }
        catch (Exception e)
        {
            // Errors from listing the runtimes, or anything the loop rethrows, are logged and not
            // propagated to the caller.
            Log.Error(e, "Failed upload portable installers to database");
        }
    }

    public async Task<FileStoreType?> UploadAndGetNewInstallerFileAsync(RuntimeIdentifier runtimeIdentifier)
    {
        // The context is disposed when the upload attempt returns.
        await using var context = InstallerDbContextFactory.CreateNewInstallerDbContext();
        return await UploadAndGetNewInstallerFileAsync(context, runtimeIdentifier);
    }

    private async Task<FileStoreType?> UploadAndGetNewInstallerFileAsync(InstallerDbContext context, RuntimeIdentifier runtimeIdentifier)
    {
        var uploadCompletionSource = new TaskCompletionSource<bool>();
        // Registered before waiting for the lock so waiters calling
        // WaitForPackageUploadToFileStoreToCompleteAsync while this attempt is queued or running
        // wait for this attempt.
        PackageUploadToFileStoreCompleteByRuntime[runtimeIdentifier] = uploadCompletionSource;
        await InstallerFileLock.WaitAsync();
        try
        {
            // The token is empty or null when no file-store copy has been recorded for this
            // runtime.
            var (fileToken, hashOfFileInDb) = await InstallerDatabaseService.GetInstallerFileTokenAndHashAsync(context, runtimeIdentifier.Value);

            // A null hash means the database holds no package for this runtime, so there is
            // nothing to upload and waiters get false.
            if (hashOfFileInDb is null)
            {
                Log.Error("No {Runtime} portable installer file present in the Installer Db", runtimeIdentifier);
                uploadCompletionSource.TrySetResult(false);
                return null;
            }
            FileStoreType? existingFileStoreFile = null;

            if (!string.IsNullOrEmpty(fileToken))
            {
                existingFileStoreFile = await FileStoreClient.GetFileInfoByTokenAsync(fileToken);
                // The stored copy is reused only when it exists and its hash equals the database
                // hash; a missing file or different hash falls through to a fresh upload.
                if (existingFileStoreFile is not null && existingFileStoreFile.Sha256Hash == hashOfFileInDb)
                {
                    Log.Debug("Current {Runtime} Portable Installer file is the latest. SHA256 = {HashOfFileInDb}", runtimeIdentifier, hashOfFileInDb);
                    uploadCompletionSource.TrySetResult(true);
                    return existingFileStoreFile;
                }
            }

            Log.Debug("{Runtime} Installer package hash mismatch. DB SHA256 = {HashOfFileInDb}; FileStore SHA56 = {Sha256Hash}", runtimeIdentifier, hashOfFileInDb, existingFileStoreFile?.Sha256Hash);

            var latestInstallerFile = InstallerDatabaseService.GetLatestInstallerFile(context, runtimeIdentifier.Value);
            var fileName = string.Format(InstallerPackageFileName, runtimeIdentifier);
            // Passing CancellationToken.None means the upload is not cancelled from here.
            var uploadedFileStoreFile = await FileStoreClient.UploadByteContentAsync(CancellationToken.None, latestInstallerFile.File, fileName, FileStoreFilePurpose.InstallerPackage);

            if (uploadedFileStoreFile is null)
            {
                Log.Error("Unable to upload the {Runtime} installer file to the filestore", runtimeIdentifier);
                uploadCompletionSource.SetResult(false);
                return null;
            }

            // The upload is accepted only if the file store reports the same SHA-256 as the
            // database; otherwise the database token is left unchanged.
            if (uploadedFileStoreFile.Sha256Hash != hashOfFileInDb)
            {
                Log.Error("An error occurred while uploading {Runtime} Installer file. Hashes do not match", runtimeIdentifier);
                uploadCompletionSource.SetResult(false);
                return null;
            }

            // The old file is removed only after the new one is verified, and a failed delete is
            // only a warning, so the token update below still runs.
            if (existingFileStoreFile?.Token is not null)
            {
                try
                {
                    await FileStoreClient.DeleteFileAsync(CancellationToken.None, existingFileStoreFile.Token);
                    Log.Debug("Removed previous {Runtime} portable installer file. Hash = {Sha256Hash}, Token = {Token}", runtimeIdentifier, existingFileStoreFile.Sha256Hash, existingFileStoreFile.Token);
                }
                catch (Exception exception)
                {
                    Log.Warning(exception, "Unable to delete the previous {Runtime} installer file. Token = {Token}", runtimeIdentifier, existingFileStoreFile.Token);
                }
            }

            Log.Debug("{Runtime} Portable installer package was uploaded to FS", runtimeIdentifier);
            // The token is saved before completion is set, so a waiter that sees true can read the
            // new token from the database.
            await InstallerDatabaseService.UpdatePackageTokenAsync(context, runtimeIdentifier, uploadedFileStoreFile.Token);
            uploadCompletionSource.SetResult(true);
            return uploadedFileStoreFile;
        }
        catch (Exception e)
        {
            // Setting false here keeps waiters from hanging when any step throws.
            Log.Error(e, "An exception occurred while check/upload {Runtime} Installer file", runtimeIdentifier);
            uploadCompletionSource.SetResult(false);
            return null;
        }
        finally
        {
            // Released on every path, including the early returns, so the next queued runtime can
            // proceed.
            InstallerFileLock.Release();
        }
    }

    public async ValueTask<DBTableStats> GetTableStats()
    {
        // Sizes the InstallerPackages table using the installer database connection string.
        return await GetTableSizeGbAsync(MSParameterInfo.SqlConnectionStringInstaller.connectionStringUseable, "InstallerPackages");
    }

    public async Task<string> GetEncryptionKeyDecryptedBase64Async()
    {
        await using var context = InstallerDbContextFactory.CreateNewInstallerDbContext();
        // The key is stored encrypted and Base64-encoded; it is decoded, decrypted with the
        // configured key, and re-encoded as Base64 for the caller.
        var encryptedBytes = Convert.FromBase64String(await InstallerDatabaseService.GetEncryptionKeyEncryptedBase64Async(context));
        var decryptedBytes = EncryptionService.DecryptFromConfig(encryptedBytes);
        return Convert.ToBase64String(decryptedBytes);
    }

    public async Task<bool> WaitForPackageUploadToFileStoreToCompleteAsync(RuntimeIdentifier runtimeIdentifier)
    {
        // Returns false at once if no attempt was ever registered for the runtime. Otherwise it
        // awaits the most recently registered attempt, which may still be queued behind the lock.
        return PackageUploadToFileStoreCompleteByRuntime.TryGetValue(runtimeIdentifier, out var taskCompletionSource) && await taskCompletionSource.Task;
    }
}
