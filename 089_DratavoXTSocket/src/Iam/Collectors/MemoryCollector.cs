/*
 * Reports memory figures for the current process on request. Collect picks a reader by feature and
 * wraps its value in a CollectorResult.Data, returning null for any other feature. Start and Stop
 * complete at once, and values are read fresh on each Collect. Process reports sizes in bytes,
 * which are divided by 1024*1024 into whole MiB, truncating any remainder.
 */
using System.Diagnostics;
using Dratavo.XTSocket.Common.Iam.Interfaces;
using Dratavo.XTSocket.Iam.Interfaces;
using Dratavo.XTSocket.Iam.Model;

namespace Dratavo.XTSocket.Iam.Collectors;

internal class MemoryCollector : ICollector
{
    private IMemoryApi _IMemoryApi;
    
    public MemoryCollector(IMemoryApi iMemoryApi)
    {
        _IMemoryApi = iMemoryApi;
    }
    
    public Task Start(IAM iam)
    {
        return Task.CompletedTask;
    }

    public CollectorResult? Collect(IAM iam)
    {
        object? value = iam switch
        {
            IAM.RAM_USED => GetRamUsed(),
            IAM.RAM_USED_PERCENT => GetRamUsedPercent(),
            IAM.PRIVATE_MEMORY => GetPrivateMemory(),
            _ => null
        };
        return value != null ? new CollectorResult.Data(iam, value) : null;
    }

    public Task Stop(IAM iam)
    {
        return Task.CompletedTask;
    }
    
    private long GetRamUsed()
    {
        var process = Process.GetCurrentProcess();
        
        // Working Set:│
        // * Linux: /proc/self/status – VmRSS (KB)
        // * Android: /proc/self/status – VmRSS (KB)
        long workingSetBytes = process.WorkingSet64;
        return workingSetBytes / (1024 * 1024);
        
    }
    
    private int GetRamUsedPercent()
    {
        var process = Process.GetCurrentProcess();
        // This value is in MiB, so it must match the unit of
        // FetchTotalMemorySize.
        long usedMemoryMiB = process.WorkingSet64 / (1024 * 1024);
        long totalMemoryMiB = _IMemoryApi.FetchTotalMemorySize();
        switch (totalMemoryMiB)
        {
            // A total of zero returns 0 instead of dividing by zero.
            case 0:
                return 0;
        }

        // The percentage is rounded up. For example, 512 of 2048 MiB gives 25, and 100 of 3000 MiB
        // gives 3.33, which becomes 4, so any nonzero usage reports at least 1.
        return (int)Math.Ceiling((double)usedMemoryMiB / totalMemoryMiB * 100);
    }
    
    private long GetPrivateMemory()
    {
        var process = Process.GetCurrentProcess();

        long privateMemoryMiB = process.PrivateMemorySize64 / (1024 * 1024);
        return privateMemoryMiB;
    }
}
