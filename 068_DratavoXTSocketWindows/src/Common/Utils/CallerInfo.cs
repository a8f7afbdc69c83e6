using System.Diagnostics;
using System.Security.Cryptography;
using Dratavo.XTSocket.Common.Interfaces;

namespace Dratavo.XTSocket.Common.Utils;

/// <summary>
/// Reads name, version and fingerprint of a local process; the platform registers how the
/// process file is found.
/// </summary>
public class CallerInfo : ICallerInfo
{
    private readonly IFilePathExtractor filePathExtractor;

    public CallerInfo(IFilePathExtractor filePathExtractor)
    {
        this.filePathExtractor = filePathExtractor;
    }

    public string Name(int processId)
    {
        try
        {
            using var process = Process.GetProcessById(processId);
            return process.ProcessName;
        }
        catch (Exception ex) when (ex is ArgumentException or InvalidOperationException)
        {
            return null;
        }
    }

    /// <summary>
    /// SHA-256 of the process file in hex; the received sign is never taken over, so a peer cannot
    /// choose its own fingerprint.
    /// </summary>
    public string Fingerprint(int processId, string receivedSign = null)
    {
        var path = filePathExtractor.GetFilePath(processId);
        if (path == null)
        {
            return null;
        }

        try
        {
            using var stream = File.OpenRead(path);
            return Convert.ToHexString(SHA256.HashData(stream));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    public string Version(int processId)
    {
        var path = filePathExtractor.GetFilePath(processId);
        return path != null && File.Exists(path) ? FileVersionInfo.GetVersionInfo(path).FileVersion : null;
    }
}
