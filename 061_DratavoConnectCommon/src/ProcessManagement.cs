using System.Diagnostics;
using System.Runtime.InteropServices;
using Dratavo.Connect.Common.Logging;
using Polly;
using Serilog;
using Dratavo.Connect.Common.Extensions;

namespace Dratavo.Connect.Common;

public class ProcessManagement
{
    private static readonly ILogger Log = new LazyLogger(System.Reflection.MethodInfo.GetCurrentMethod()!.DeclaringType!);

    private static string[] AdminProcesses = { "mmc", "taskmgr" };
    
    public static bool TryCloseWindowsAdminUtils(int attempts = 3)
    {
        Log.Debug("Attempting to close processes: {ProcessNames}", AdminProcesses.ToCommaSeparated());

        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            Log.Debug("Non-Windows platform. No need to close administration processes");

            return true;
        }

        // Retries both on exceptions and when some process survived. Waits grow linearly: with 3
        // attempts they are 200, 400 and 600 ms, for four tries in all.
        return Policy<bool>.Handle<Exception>()
            .OrResult(success => !success)
            .WaitAndRetry(
                attempts,
                retryAttempt => TimeSpan.FromMilliseconds(200 * retryAttempt),
                (outcome, _, _, _) =>
                {
                    Log.Error(outcome.Exception, "Error stopping windows administration processes");
                    Log.Debug("Retrying process stop");
                })
            .Execute(CloseWindowsAdminUtils);
    }

    private static bool CloseWindowsAdminUtils()
    {
        bool allProcessClosed = true;

        foreach (string processName in AdminProcesses)
        {
            Log.Debug("Stopping process {ProcessName}", processName);
            
            CloseByProcessName(processName);
            
            // Verify if no more processes are running
            allProcessClosed &= Process.GetProcessesByName(processName).Length == 0;
        }

        return allProcessClosed;
    }
    
    public static void CloseByProcessName(
        string processName,
        bool force = true,
        int gracefulWaitMs = 10_000)
    {
        foreach (Process process in Process.GetProcessesByName(processName))
        {
            try
            {
                // Only windowed processes get a graceful close, which waits up to gracefulWaitMs
                // each. Windowless ones go straight to Kill when force is set.
                if (process.MainWindowHandle != IntPtr.Zero)
                {
                    process.CloseMainWindow();
                    process.WaitForExit(gracefulWaitMs);
                }

                if (force && !process.HasExited)
                {
                    // Kills the whole process tree, so child processes of the tool go with it.
                    process.Kill(entireProcessTree:true);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error killing MMC process (services.msc)");
            }
        }
    }
}
