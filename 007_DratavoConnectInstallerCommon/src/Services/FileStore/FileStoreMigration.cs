/*
 * Moves a file store to a new encryption key and moves its file metadata into a database. An
 * instance built without a config does nothing: MigrateAsync, CleanUp and Revert return at once.
 * MigrateAsync sets the paths that CleanUp and Revert later read, so it must run first. It loads
 * metadata with the old protector, backs up the root, re-encrypts encrypted files in place, writes
 * the metadata to the database, then reads any component id. CleanUp deletes the backup and the
 * old settings files, while Revert restores the root from the backup.
 */
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Definitions.FileStoreModels;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.Common.HostAccess;
using Dratavo.Connect.Common.LocalSettings;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Common.Persistent;

namespace Dratavo.Connect.Installer.Common.Services.FileStore;

public class FileStoreMigration
{
    private static readonly ILogger Log = Serilog.Log.ForContext(typeof(FileStoreMigration));

    private readonly NgAESDataProtector _oldDataEncryptor;
    private readonly NgAESDataProtector _newDataEncryptor;

    private const string FileStoreServiceComponentName = "FileStoreService";
    /// <summary>
    /// Set only by the constructors: true when built from a config, false for the parameterless
    /// constructor.
    /// </summary>
    public readonly bool PerformMigration;

    private string _filesMetadataPath;
    private string _componentIdFilePath;
    private string _fileStoreRoot;
    /// <summary>
    /// Stays null until at least one encrypted file needs re-encrypting. CleanUp skips the
    /// directory deletion while it is null.
    /// </summary>
    private string _backupDirectory;

    /// <summary>
    /// Filled by MigrateAsync only when a component id file exists.
    /// </summary>
    public string ComponentId { get; set; }

    public FileStoreMigration(FileStoreMigrationConfig config)
    {
        _oldDataEncryptor = config.OldDataProtector;
        // The new protector is built from raw key bytes. The old protector arrives ready-made and
        // reads both the metadata and the file contents.
        _newDataEncryptor = new NgAESDataProtector("secure database data", config.NewDataEncryptionKeyBytes, Log.Wrap());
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

        // A relative root folder name is resolved under the Connect path; an absolute one is used
        // as is.
        _fileStoreRoot = Path.IsPathRooted(rootFolderName) ? rootFolderName : Path.Combine(Paths.GetPathConnect(), rootFolderName);
        var settingsFolderPath = Paths.GetPathSettingsForConnectService(FileStoreServiceComponentName);
        _filesMetadataPath = Path.Combine(settingsFolderPath, FileStoreEntryPersistent.FileName);
        _componentIdFilePath = Path.Combine(settingsFolderPath, ComponentIdStore.FileName);

        // Metadata is read with the old protector before any file is rewritten.
        var files = GetFilesMetadata(_filesMetadataPath);

        await MigrateFilesToNewEncryptionAsync(files).ConfigureAwait(false);

        // Runs only after every file was re-encrypted, so a re-encryption failure throws first and
        // leaves the database untouched.
        await FileStoreDbMigration.MigrateFilesMedataToDbAsync(files, connectionString);

        RetrieveAndSaveComponentIdFromPersistentFile();
    }

    public void CleanUp(Action<string> deleteDirectoryAction)
    {
        if (!PerformMigration)
        {
            return;
        }

        if (_backupDirectory != null)
        {
            deleteDirectoryAction.Invoke(_backupDirectory);
        }

        try
        {
            // Both deletes share one try block. If the first throws, the second is skipped and
            // only a warning is logged.
            File.Delete(_filesMetadataPath);
            File.Delete(_componentIdFilePath);
        }
        catch
        {
            Log.Warning("Deletion of filestore file metadata or filestore component id failed");
        }
    }

    private List<FileStoreEntry> GetFilesMetadata(string filesMetadataPath)
    {
        // A missing metadata file gives an empty list, so nothing is re-encrypted and the database
        // migration receives no entries.
        if (!File.Exists(filesMetadataPath))
        {
            return new List<FileStoreEntry>();
        }

        return new FileStoreEntryPersistent(filesMetadataPath, _oldDataEncryptor, Log.ForContext<FileStoreEntryPersistent>().Wrap())
            .Load().Values.ToList();
    }

    private async Task MigrateFilesToNewEncryptionAsync(List<FileStoreEntry> files)
    {
        // Only entries marked encrypted whose file exists on disk are re-encrypted.
        var encryptedFilesPaths = files.Where(x => x.Encrypted).Select(x => x.Location(_fileStoreRoot)).Where(File.Exists)
            .ToList();

        if (!encryptedFilesPaths.Any())
        {
            //Nothing to migrate
            return;
        }

        // The whole root is backed up once, before the first rewrite, so Revert can restore every
        // file even if the loop stops partway.
        _backupDirectory = HostAccess.FileSystem.BackupDirectory(_fileStoreRoot, "_BACKUP");
        try
        {
            foreach (var fileStorePath in encryptedFilesPaths)
            {
                await ReEncryptFileAsync(fileStorePath).ConfigureAwait(false);
            }
        }
        catch (Exception ex)
        {
            // Files re-encrypted before the failure stay rewritten until Revert restores the
            // backup.
            throw new Exception("FileStore Servier files re-encryption failed.", ex);
        }
    }

    private void RetrieveAndSaveComponentIdFromPersistentFile()
    {
        if (File.Exists(_componentIdFilePath))
        {
            // The id is read by component name through ComponentIdStore. The path only decides
            // whether to read it.
            var componentIdStore = new ComponentIdStore(FileStoreServiceComponentName, Log.Wrap(), null);
            ComponentId = componentIdStore.GetComponentId();
        }
    }

    public void Revert()
    {
        if (!PerformMigration)
        {
            return;
        }
        HostAccess.FileSystem.RestoreDirectoryFromBackup(_backupDirectory, _fileStoreRoot);
    }

    private async Task ReEncryptFileAsync(string filePath)
    {
        // FileShare.None keeps other handles off the file during the read, decrypt and rewrite.
        using var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None);

        using var decrypted = await _oldDataEncryptor.DecryptFromStreamAsync(fileStream).ConfigureAwait(false);
        using var encrypted = await _newDataEncryptor.EncryptToStreamAsync(decrypted).ConfigureAwait(false);

        // Truncating to zero also moves the position back to the start, so the new ciphertext
        // replaces the old bytes instead of being appended.
        fileStream.SetLength(0);
        await encrypted.CopyToAsync(fileStream).ConfigureAwait(false);
    }
}
