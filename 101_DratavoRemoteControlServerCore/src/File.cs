using System;
using System.IO;

namespace Dratavo.RemoteControl.Server.Core;

/// <summary>
/// File Adapter
/// </summary>
public class File : IFile
{
    /// <summary>
    /// Gets or sets the default.
    /// </summary>
    /// <value>
    /// The default.
    /// </value>
    public static IFile Default
    {
        // Volatile field means a replaced adapter is seen by every thread on its next read.
        get => _default;
        // Assigning a test double here redirects all reads; setting null makes later reads throw.
        set => _default = value;
    }

    /// <summary>
    /// The default
    /// </summary>
    private static volatile IFile _default = new File();

    /// <summary>
    /// Reads the contents of the file into a byte array.
    /// </summary>
    /// <param name="fileFullPath">full path of the file</param>
    public byte[] FileReadAllBytes(string fileFullPath)
    {
        // Empty paths are rejected too, reported as ArgumentNullException.
        if (string.IsNullOrEmpty(fileFullPath))
        {
            throw new ArgumentNullException(nameof(fileFullPath));
        }
        return System.IO.File.ReadAllBytes(fileFullPath);
    }
}
