/*
 * Loads the secured encryption keys and initializes the installer's data encryptors. With database
 * access, it copies MS and FS keys into the manifest's EncryptionInfo. For each installed MS or FS
 * service it then requires those manifest keys and hands them to InstallerExtras, which sets them
 * up on Context.InstallerEncryptor. Missing keys or a key failure stop the strategy with an
 * exception.
 */
using System.Security.Cryptography;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Cloning;
using Dratavo.Connect.Common.Encryption;

namespace Dratavo.Connect.Installer.Common.Services.Cloning.Strategy;

/// <inheritdoc />
internal class EncryptionInfoAssemblyStrategy : BaseInfoAssemblyStrategy
{
    /// <inheritdoc />
    public override string Name => "Encryption info";

    /// <inheritdoc />
    public override async Task ExecuteAsync()
    {
        // initialize encryptors
        
        if (Context.MsDbAvailable || Context.FsDbAvailable)
        {
            // store 'master' keys in manifest, for other to use as backup.
            // this step always runs once, since it's exclusive to 'master'
            if (Context.MsDbAvailable)
                Manifest.EncryptionInfo.MsDekSecured = await SQLHelper.FetchSecuredDataEncryptionKeyAsync(Context.MsConnStr, "MS_DEK");
            // FS keys are read through the FS connection only when the FS DB is available.
            if (Context.FsDbAvailable)
            {
                // Unlike the other strategies' queries, these key fetches are not wrapped in
                // Retry.DoAsync.
                Manifest.EncryptionInfo.FsKekSecured = await SQLHelper.FetchSecuredDataEncryptionKeyAsync(Context.FsConnStr, "FS_KEK");
                Manifest.EncryptionInfo.FsDekSecured = await SQLHelper.FetchSecuredDataEncryptionKeyAsync(Context.FsConnStr, "FS_DEK");
            }
        }

        if (Context.MsInstalled)
        {
            // Without database access, this relies on whatever the manifest already holds; an
            // empty value stops the strategy.
            if (string.IsNullOrEmpty(Manifest.EncryptionInfo.MsDekSecured))
            {
                throw new InvalidOperationException("Missing MS encryption keys from db. Cannot initialize data encryptor.");
            }
            try
            {
                InstallerExtras.UseEncryptionKeysFromInstalledMsNoDbAccess(Context.InstallerConfigs,
                    Context.InstallerEncryptor, Manifest.EncryptionInfo.MsDekSecured);
            }
            catch (CryptographicException e)
            {
                // A cryptographic failure is rethrown as InvalidOperationException with a hint
                // that the service and database must come from the same installation; other errors
                // are logged and rethrown unchanged.
                Log.Error("Failed to init MS data encryptor: {EMessage}", e.Message);
                throw new InvalidOperationException(
                    "Failed to init MS data encryptor because of invalid encryption keys. Please make sure Management Service and database are from the same installation.");
            }
            catch (Exception e)
            {
                Log.Error("Failed to init MS data encryptor: {EMessage}", e.Message);
                throw;
            }
        }

        if (Context.FsInstalled)
        {
            // FS needs both the KEK and the DEK; either one being empty stops the strategy.
            if (string.IsNullOrEmpty(Manifest.EncryptionInfo.FsKekSecured) || string.IsNullOrEmpty(Manifest.EncryptionInfo.FsDekSecured))
            {
                throw new InvalidOperationException("Missing FS encryption keys from db. Cannot initialize data encryptor.");
            }
            try
            {
                InstallerExtras.UseEncryptionKeysFromInstalledFsNoDbAccess(Context.InstallerConfigs,
                    Context.InstallerEncryptor, Manifest.EncryptionInfo.FsKekSecured, Manifest.EncryptionInfo.FsDekSecured);
            }
            catch (CryptographicException e)
            {
                // As with MS, a cryptographic failure is reported as a key mismatch between the
                // File Store Service and its database.
                Log.Error("Failed to init FS data encryptor: {EMessage}", e.Message);
                throw new InvalidOperationException(
                    "Failed to init FS data encryptor because of invalid encryption keys. Please make sure File Store Service and database are from the same installation.");
            }
            catch (Exception e)
            {
                Log.Error("Failed to init FS data encryptor: {EMessage}", e.Message);
                throw;
            }
        }
    }
}
