/*
 * Loads the secured MS and File Store data encryption keys from their databases into the manifest,
 * then uses them to set up the installer's encryptor for each component that is installed locally.
 * An installed component whose keys are empty stops the cloning with InvalidOperationException. A
 * CryptographicException while applying the keys is turned into a message pointing to a mismatch
 * between the service and its database, while any other error is logged and rethrown unchanged.
 */
using System.Security.Cryptography;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Cloning;
namespace Dratavo.IoT.Installer.Common.Services.Cloning.Strategy;

internal class EncryptionInfoAssemblyStrategy : BaseInfoAssemblyStrategy
{
    public override string Name => "Encryption info";

    public override async Task ExecuteAsync()
    {
        // Each key is read only from a database that is available, and these reads are not retried.
        if (Context.MsDbAvailable || Context.FsDbAvailable)
        {
            if (Context.MsDbAvailable)
                Manifest.EncryptionInfo.MsDekSecured = await SQLHelper.FetchSecuredDataEncryptionKeyAsync(Context.MsConnStr, "MS_DEK");
            if (Context.FsDbAvailable)
            {
                Manifest.EncryptionInfo.FsKekSecured = await SQLHelper.FetchSecuredDataEncryptionKeyAsync(Context.FsConnStr, "FS_KEK");
                Manifest.EncryptionInfo.FsDekSecured = await SQLHelper.FetchSecuredDataEncryptionKeyAsync(Context.FsConnStr, "FS_DEK");
            }
        }

        // MS data encrytion key
        if (Context.MsInstalled)
        {
            // An installed MS needs the key even when its database is unavailable. In that case
            // the manifest value may still be empty, and this throws.
            if (string.IsNullOrEmpty(Manifest.EncryptionInfo.MsDekSecured))
            {
                throw new InvalidOperationException("Missing MS encryption keys from db. Cannot initialize data encryptor.");
            }

            try
            {
                InstallerExtras.UseEncryptionKeysFromInstalledMsNoDbAccess(Context.InstallerConfigs, Context.InstallerEncryptor, Manifest.EncryptionInfo.MsDekSecured);
            }
            catch (CryptographicException ce)
            {
                Log.Error("Failed to init MS data encryptor: {EMessage}", ce.Message);
                // The new exception replaces the cryptographic error, whose message survives only
                // in the log.
                throw new InvalidOperationException("Failed to init MS data encryptor because of invalid encryption keys. Please make sure Management Service and database are from the same installation.");
            }
            catch (Exception e)
            {
                Log.Error("Failed to init MS data encryptor: {EMessage}", e.Message);
                throw;
            }
        }

        // FS data encrytion key
        if (Context.FsInstalled)
        {
            // The File Store needs both the key-encryption key and the data key, and either one
            // being empty stops the process.
            if (string.IsNullOrEmpty(Manifest.EncryptionInfo.FsKekSecured) || string.IsNullOrEmpty(Manifest.EncryptionInfo.FsDekSecured))
            {
                throw new InvalidOperationException("Missing FS encryption keys from db. Cannot initialize data encryptor.");
            }

            try
            {
                // Applies the keys without opening a database connection, using only the values
                // fetched above.
                InstallerExtras.UseEncryptionKeysFromInstalledFsNoDbAccess(Context.InstallerConfigs, Context.InstallerEncryptor, Manifest.EncryptionInfo.FsKekSecured, Manifest.EncryptionInfo.FsDekSecured);
            }
            catch (CryptographicException ce)
            {
                Log.Error("Failed to init FS data encryptor: {EMessage}", ce.Message);
                throw new InvalidOperationException("Failed to init FS data encryptor because of invalid encryption keys. Please make sure File Store Service and database are from the same installation.");
            }
            catch (Exception e)
            {
                Log.Error("Failed to init FS data encryptor: {EMessage}", e.Message);
                throw;
            }
        }
    }
}
