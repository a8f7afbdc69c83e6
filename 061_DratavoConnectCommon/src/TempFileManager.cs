using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

using Dratavo.Connect.Common.Encryption;

namespace Dratavo.Connect.Common;

/// <summary>
/// Manages encryption/decryption of targeted files on disk,
/// when they are won't be in use for a period of time.
/// Restores their original contents back when needed / app shutdown.
/// </summary>
public class TempFileManager
{
    /// <summary>
    /// A fresh key is made for each instance, so stashed files can only be restored by the same
    /// instance in the same process.
    /// </summary>
    private NgAESDataProtector fileProtector;
    private Dictionary<string, string> realToTempFileMap = new Dictionary<string, string>();

    public TempFileManager()
    {
        fileProtector = new NgAESDataProtector("secure temp files", NgEncryptionHelper.CreateEncryptionKeyBytes());
    }

    /// <summary>
    /// Encrypts the specified file at fullPath into a temp dir / scratchpad to hide it from the command data lookup service
    /// </summary>
    /// <param name="fullPath">file full path</param>
    /// <returns>task</returns>
    public async Task StashAsync(string fullPath)
    {
        string tempPath = LocalSettings.Paths.GetTempFilePath();

        await using FileStream srcFs = File.OpenRead(fullPath);
        // FileMode.Create truncates any existing file at the temp path before the encrypted
        // content is written.
        await using FileStream destFs = new FileStream(tempPath, FileMode.Create);
        await fileProtector.EncryptToStreamAsync(srcFs, destFs);
        await destFs.FlushAsync();

        // The map entry is written only after encryption succeeds; stashing the same path twice
        // replaces the earlier temp path, leaving the older temp file unrestored.
        realToTempFileMap[fullPath] = tempPath;
    }

    /// <summary>
    /// Restores all stashed contents
    /// </summary>
    public async Task RestoreAllAsync()
    {
        foreach ((string fullPath, string tempPath) in new List<KeyValuePair<string, string>>(realToTempFileMap))
        {
            await using FileStream srcFs = File.OpenRead(tempPath);
            // The original file is overwritten with the decrypted content; the source file itself
            // was never removed by StashAsync.
            await using FileStream destFs = new FileStream(fullPath, FileMode.Create);
            await fileProtector.DecryptFromStreamAsync(srcFs, destFs);
            await destFs.FlushAsync();
            // The source stream is closed before deletion because an open handle can keep the temp
            // file from being deleted.
            srcFs.Close();
            File.Delete(tempPath);
            realToTempFileMap.Remove(fullPath);
        }
    }
}
