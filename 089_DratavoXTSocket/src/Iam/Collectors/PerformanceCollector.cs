/*
 * Reports the current process's scheduling priority as a coarse label. Collect answers only
 * APP_PRIORITY and returns null for any other feature. Idle and BelowNormal map to "Low", Normal
 * maps to "Normal", the three higher classes map to "High", and any other value maps to "Unknown".
 * Start and Stop complete at once.
 */
using System.Diagnostics;
using Dratavo.XTSocket.Iam.Interfaces;
using Dratavo.XTSocket.Iam.Model;

namespace Dratavo.XTSocket.Iam.Collectors;

internal sealed class PerformanceCollector : ICollector
{
    public async Task Start(IAM iam)
    {
        await Task.CompletedTask;
    }

    public CollectorResult? Collect(IAM iam)
    {
        object? value = iam == IAM.APP_PRIORITY ? GetAppPriority() : null;
        return value != null ? new CollectorResult.Data(iam, value) : null;
    }

    private string GetAppPriority()
    {
        var process = Process.GetCurrentProcess();
        return process.PriorityClass switch
        {
            ProcessPriorityClass.Idle => "Low",
            ProcessPriorityClass.BelowNormal => "Low",
            ProcessPriorityClass.Normal => "Normal",
            ProcessPriorityClass.AboveNormal => "High",
            ProcessPriorityClass.High => "High",
            ProcessPriorityClass.RealTime => "High",
            _ => "Unknown"
        };
    }

    public async Task Stop(IAM iam)
    {
        await Task.CompletedTask;
    }
   
}
