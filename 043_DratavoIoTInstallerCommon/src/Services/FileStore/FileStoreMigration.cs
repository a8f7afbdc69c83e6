/*
 * Converts an existing file store during installation. It re-encrypts encrypted files from the old
 * protector to a new key, copies their metadata into SQL and reads a stored component id. The
 * parameterless constructor turns MigrateAsync, CleanUp and Revert into no-ops. MigrateAsync must
 * run first because it sets the paths and the backup directory used later. Revert restores that
 * backup, and CleanUp deletes the backup along with the old metadata file and the component-id
 * file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Serilog;
using Dratavo.IoT.Common.Encryption;
using Dratavo.IoT.Common.LocalSettings;
using Dratavo.IoT.Common.Definitions.FileStoreModels;
using Dratavo.IoT.Common.HostAccess;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Common.Persistent;
using Paths = Dratavo.IoT.Common.LocalSettings.Paths;

namespace Dratavo.IoT.Installer.Common.Services.FileStore;

public class FileStoreMigration
{
    private static readonly ILogger Log = Serilog.Log.ForContext(typeof(FileStoreMigration));

    private readonly NgAESDataProtector oldDataEncryptor;
    private readonly NgAESDataProtector newDataEncryptor;
    private const string FileStoreServiceComponentName = "FileStoreService";

    /// <summary>
    /// True only when the object is built from a FileStoreMigrationConfig.
    /// </summary>
    public readonly bool PerformMigration;
    private string filesMetadataPath;
    private string componentIdFilePath;
    private string fileStoreRoot;
    private string backupDirectory;
    public string ComponentId { get; set; }

    public FileStoreMigration(FileStoreMigrationConfig config)
    {
        oldDataEncryptor = config.OldDataProtector;
        // The new protector is built here from raw key bytes. The old protector arrives ready-made
        // in the config.
        newDataEncryptor = new NgAESDataProtector("secure database data", config.NewDataEncryptionKeyBytes, Log.Wrap());
        PerformMigration = true;
    }

    public FileStoreMigration()
    {
        PerformMigration = false;
    }

    public async Task MigrateAsync(string connectionString, string rootFolderName)
    {
        if (!PerformMigration)
        {
            return;
        }
        // A relative root name is resolved under Paths.GetPathConnect(). A rooted path is used as
        // given.
        fileStoreRoot = Path.IsPathRooted(rootFolderName)
            ? rootFolderName
            : Path.Combine(Paths.GetPathConnect(), rootFolderName);

        string fileStoreServiceComponentFolder = Paths.GetPathSettingsForConnectService(FileStoreServiceComponentName);

        filesMetadataPath = Path.Combine(fileStoreServiceComponentFolder, FileStoreEntryPersistent.FileName);
        componentIdFilePath = Path.Combine(fileStoreServiceComponentFolder, ComponentIdStore.FileName);

        // A missing metadata file gives an empty list, which turns both following steps into
        // no-ops.
        var files = GetFilesMetadata(filesMetadataPath);

        // Files are re-encrypted before the database insert. If the insert throws, the files stay
        // re-encrypted until Revert restores the backup.
        await MigrateFilesToNewEncryptionAsync(files).ConfigureAwait(false);
        await FileStoreDbMigration.MigrateFilesMedataToDbAsync(files, connectionString);

        // ComponentId is left unchanged when the component-id file does not exist.
        RetrieveAndSaveComponentIdFromPersistentFile();
    }

    public void CleanUp(Action<string> deleteDirectoryAction)
    {
        if (!PerformMigration)
        {
            return;
        }

        // Stays null when no encrypted file was found, because no backup was taken.
        if (backupDirectory != null) {
            deleteDirectoryAction(backupDirectory);
        }
        // A failure is only logged. If the first delete throws, the second is not attempted.
        try {
            File.Delete(filesMetadataPath);
            File.Delete(componentIdFilePath);
        }
        catch {
            Log.Warning("Deletion of filestore file metadata or filestore component id failed");
        }
    }

    private List<FileStoreEntry> GetFilesMetadata(string filesMetadataPath)
    {
        if (!File.Exists(filesMetadataPath))
        {
            return [];
        }

        var fsMetadataStore = new FileStoreEntryPersistent(filesMetadataPath, oldDataEncryptor, Log.ForContext<FileStoreEntryPersistent>().Wrap());
        var metadata = fsMetadataStore.Load().Values.ToList();
        return metadata;
    }

    private async Task MigrateFilesToNewEncryptionAsync(List<FileStoreEntry> files)
    {
        // Only entries marked Encrypted whose resolved location exists on disk are processed.
        // Entries whose files are missing are skipped silently.
        var encryptedFiles = files.Where(x => x.Encrypted).Select(x => x.Location(fileStoreRoot)).Where(File.Exists).ToList();
        if (!encryptedFiles.Any())
        {
            return;
        }
        // The backup is taken once, before any file is rewritten, and only when at least one file
        // needs re-encryption.
        backupDirectory = FileSystem.BackupDirectory(fileStoreRoot, "_BACKUP");

        try
        {
            foreach (var path in encryptedFiles)
            {
                await ReEncryptFileAsync(path).ConfigureAwait(false);
            }
        }
        catch(Exception e) {
            // Files processed before the failing one stay re-encrypted. The backup is the way to
            // undo them.
            throw new Exception("FileStore Servier files re-encryption failed.", e);
        }
    }

    private void RetrieveAndSaveComponentIdFromPersistentFile()
    {
        if (File.Exists(componentIdFilePath))
        {
            // The store is looked up by component name. componentIdFilePath serves here only as
            // the existence check.
            var idStore = new ComponentIdStore(FileStoreServiceComponentName, Log.Wrap());
            ComponentId = idStore.GetComponentId();
        }
    }

    public void Revert()
    {
        if (!PerformMigration)
        {
            return;
        }
        FileSystem.RestoreDirectoryFromBackup(this.backupDirectory, fileStoreRoot);
    }

    private async Task ReEncryptFileAsync(string filePath)
    {
        // The file is opened with no sharing, and its content is truncated only after both
        // decryption and re-encryption have returned their streams.
        using var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
        using var decrypted = await oldDataEncryptor.DecryptFromStreamAsync(fileStream).ConfigureAwait(false);
        using var encrypted = await newDataEncryptor.EncryptToStreamAsync(decrypted).ConfigureAwait(false);
        {
            // Setting the length to 0 also moves the position back to 0, so the copy writes the
            // new ciphertext from the start of the file.
            fileStream.SetLength(0);
            await encrypted.CopyToAsync(fileStream).ConfigureAwait(false);
        }
    }
}
