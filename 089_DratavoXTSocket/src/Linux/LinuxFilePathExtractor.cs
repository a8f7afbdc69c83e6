using System.Diagnostics;
using Dratavo.XTSocket.Common.Interfaces;

namespace Dratavo.XTSocket.Linux;

/// <summary>
/// Reads /proc/{pid}/exe; where there is no /proc (macOS) the process's main module is asked.
/// </summary>
internal class LinuxFilePathExtractor : IFilePathExtractor
{
    public string GetFilePath(int processId)
    {
        if (processId <= 0)
        {
            return null;
        }

        try
        {
            var procExe = new FileInfo($"/proc/{processId}/exe");
            if (Directory.Exists("/proc"))
            {
                return procExe.Exists ? procExe.LinkTarget : null;
            }

            using var process = Process.GetProcessById(processId);
            return process.MainModule?.FileName;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException
                                       or InvalidOperationException or System.ComponentModel.Win32Exception)
        {
            return null;
        }
    }
}
