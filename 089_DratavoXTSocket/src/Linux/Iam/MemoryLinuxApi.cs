using Dratavo.XTSocket.Common.Iam.Interfaces;

namespace Dratavo.XTSocket.Linux.Iam;

internal class MemoryLinuxApi : IMemoryApi
{
    /// <summary>
    /// MemTotal of /proc/meminfo (kB) in MiB; 0 when it cannot be read.
    /// </summary>
    public long FetchTotalMemorySize()
    {
        if (!File.Exists("/proc/meminfo"))
        {
            return 0;
        }

        var line = File.ReadLines("/proc/meminfo").FirstOrDefault(l => l.StartsWith("MemTotal:", StringComparison.Ordinal));
        var parts = line?.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        return parts != null && parts.Length >= 2 && long.TryParse(parts[1], out var kiloBytes) ? kiloBytes / 1024 : 0;
    }
}
