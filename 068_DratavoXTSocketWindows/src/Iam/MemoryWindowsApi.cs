using Dratavo.XTSocket.Common.Iam.Interfaces;
using Dratavo.XTSocket.Windows.Interop;
using System.Runtime.InteropServices;

namespace Dratavo.XTSocket.Windows.Iam;

internal class MemoryWindowsApi : IMemoryApi
{
    /// <summary>
    /// Installed physical memory in MiB; 0 when the system call fails.
    /// </summary>
    public long FetchTotalMemorySize()
    {
        var status = new MEMORYSTATUSEX { dwLength = (uint)Marshal.SizeOf<MEMORYSTATUSEX>() };
        return Kernel32.GlobalMemoryStatusEx(ref status) ? (long)(status.ullTotalPhys / (1024 * 1024)) : 0;
    }
}
