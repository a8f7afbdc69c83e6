using System.Runtime.InteropServices;

namespace Dratavo.Connect.Common.Diagnostics;

/// <summary>
/// Physical memory of this machine: from psapi GetPerformanceInfo on Windows, from /proc/meminfo
/// elsewhere.
/// </summary>
public static class PerformanceInfo
{
    public static long GetPhysicalAvailableMemoryInBytes() => ReadMemory().AvailableBytes;

    /// <summary>
    /// Integer division truncates: 8,192,000,000 bytes gives 7812 MiB.
    /// </summary>
    public static long GetTotalMemoryInMiB() => ReadMemory().TotalBytes / (1024 * 1024);

    private static (long TotalBytes, long AvailableBytes) ReadMemory()
    {
        if (OperatingSystem.IsWindows())
        {
            // Size is also passed as the byte count, so it must match the struct layout below.
            var info = new PerformanceInformation { Size = Marshal.SizeOf<PerformanceInformation>() };
            // On failure both values are 0 and no exception is thrown.
            if (!GetPerformanceInfo(out info, info.Size))
                return (0, 0);
            var pageSize = info.PageSize.ToInt64();
            // The API counts in pages: 2,000,000 pages of 4096 bytes is 8,192,000,000 bytes.
            return (info.PhysicalTotal.ToInt64() * pageSize, info.PhysicalAvailable.ToInt64() * pageSize);
        }

        // Values in /proc/meminfo are in kB, e.g. "MemAvailable:   8123456 kB".
        long total = 0, available = 0;
        foreach (var line in File.ReadLines("/proc/meminfo"))
        {
            // "MemTotal:   16000000 kB" becomes "MemTotal:", "16000000" and "kB".
            var parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length >= 2 && long.TryParse(parts[1], out var kb))
            {
                if (parts[0] == "MemTotal:")
                    total = kb * 1024;
                else if (parts[0] == "MemAvailable:")
                    available = kb * 1024;
            }
        }
        // A line that was not found leaves its value at 0.
        return (total, available);
    }

    [DllImport("psapi.dll", SetLastError = true)]
    private static extern bool GetPerformanceInfo(out PerformanceInformation performanceInformation, int size);

    [StructLayout(LayoutKind.Sequential)]
    private struct PerformanceInformation
    {
        public int Size;
        public IntPtr CommitTotal;
        public IntPtr CommitLimit;
        public IntPtr CommitPeak;
        public IntPtr PhysicalTotal;
        public IntPtr PhysicalAvailable;
        public IntPtr SystemCache;
        public IntPtr KernelTotal;
        public IntPtr KernelPaged;
        public IntPtr KernelNonPaged;
        public IntPtr PageSize;
        public int HandlesCount;
        public int ProcessCount;
        public int ThreadCount;
    }
}
