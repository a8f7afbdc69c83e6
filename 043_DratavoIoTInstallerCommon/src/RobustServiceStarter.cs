/*
 * Starts and stops Windows services through ServiceController and reports the outcome as a
 * ServiceOperationResult. StartAndConfirm first stops a running service through
 * StopServiceIfRunning, then starts it and polls until it is Running, falls back to Stopped after
 * having left that state, or 60 seconds pass. ToggleServiceStateAsync only issues a start or stop
 * request and returns without waiting for the new state.
 */
using Serilog;
using Dratavo.IoT.Common.Installer;
using System.Diagnostics;
using System.Runtime.Versioning;
using System.ServiceProcess;

namespace Dratavo.IoT.Installer.Common
{
    [SupportedOSPlatform("Windows")]
    public class RobustServiceStarter
    {
        /// <summary>
        /// One limit is shared by the stop wait and the start polling loop, so a full restart can
        /// take up to about two minutes.
        /// </summary>
        private const int MAXMSTOWAIT = 60000; // 60 seconds
        private static readonly ILogger Log = Serilog.Log.ForContext(typeof(RobustServiceStarter));

        public static ServiceOperationResult StartAndConfirm(ServiceController sc)
        {
            // A running service is restarted rather than left as it is. If the stop fails or times
            // out, nothing is started.
            if (!StopServiceIfRunning(sc))
            {
                return ServiceOperationResult.Create(false, $"{sc.ServiceName} was already running but cannot be stopped within {MAXMSTOWAIT} ms");
            }

            Log.Debug("Starting {ScDisplayName}...", sc.DisplayName);
            try
            {
                Stopwatch sw = new Stopwatch();
                sw.Start();
                bool hasSeenNotRunningState = false;
                sc.Start();
                Log.Debug(" Start() called");
                // Status is polled every 10 ms. Refresh is needed because ServiceController keeps
                // a cached Status until it is refreshed.
                while (sw.ElapsedMilliseconds < MAXMSTOWAIT)
                {
                    Thread.Sleep(10);
                    sc.Refresh();
                    var status = sc.Status;
                    if (status == ServiceControllerStatus.Running)
                    {
                        Log.Debug(" Running!");
                        return ServiceOperationResult.Create(true, "");
                    }
                    else
                    {
                        // A poll that still sees Stopped right after Start() is not a failure.
                        // Only a Stopped seen after some other state, such as StartPending, counts
                        // as the service stopping again.
                        if (!hasSeenNotRunningState && status != ServiceControllerStatus.Stopped)
                        {
                            Log.Debug(" Status changed to {ServiceControllerStatus}", status);
                            hasSeenNotRunningState = true;
                        }
                        if (hasSeenNotRunningState && status == ServiceControllerStatus.Stopped)
                        {
                            Log.Debug(" Service has stopped.");
                            return ServiceOperationResult.Create(false, sc.DisplayName + " started then stopped.");
                        }
                    }
                }
                return ServiceOperationResult.Create(false, $"{sc.DisplayName} did not start within {MAXMSTOWAIT} milliseconds");
            }
            catch (Exception ex)
            {
                Log.Error(ex, " Could not start service {ScDisplayName}", sc.DisplayName);
                return ServiceOperationResult.Create(false, ex.Message);
            }
        }

        public static bool StopServiceIfRunning(ServiceController sc)
        {
            try
            {
                if (sc.Status == ServiceControllerStatus.Running)
                {
                    Log.Debug($"Stopping {{ScDisplayName}}...", sc.DisplayName);
                    sc.Stop();
                    Log.Debug($" Stop() called");
                    // WaitForStatus throws when the timeout passes, so a slow stop ends in the
                    // catch and returns false.
                    sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMilliseconds(MAXMSTOWAIT));
                    Log.Debug(" Stoppped! ");
                }
                // else service is already present and not running - no failure here
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Could not stop service {ScDisplayName}", sc.DisplayName);
                return false;
            }
        }

        public static async Task<ServiceOperationResult> ToggleServiceStateAsync(ServiceController sc)
        {
            try
            {
                // Refresh comes first so the switch acts on the current state rather than a cached
                // one.
                sc.Refresh();
                switch (sc.Status)
                {
                    case ServiceControllerStatus.Stopped:
                        // Start and Stop run through Task.Run, so the service-control call does
                        // not use the awaiting caller's thread.
                        await Task.Run(() =>
                        {
                            sc.Start();
                            Log.Information("Requested to start service {Name}", sc.ServiceName);
                        });
                        break;
                    case ServiceControllerStatus.Running:
                        await Task.Run(() =>
                        {
                            sc.Stop();
                            Log.Information("Requested to stop service {Name}", sc.ServiceName);
                        });
                        break;
                    // Pending states get no request and are still reported as success.
                    default:
                        Log.Information("Service {Name} has pending action. Current status is {Status}", sc.ServiceName, sc.Status);
                        break;
                }
                return ServiceOperationResult.Create(true, "");
            }
            catch (Exception ex)
            {
                // Win32 errors 1056 and 1062 found as the inner exception are handled like the
                // pending case: logged and reported as success. Any other failure returns the
                // inner exception's message when there is one.
                if (ex.InnerException is System.ComponentModel.Win32Exception { NativeErrorCode: 1056 or 1062 })
                {
                    Log.Information("Service {Name} has pending action. Current status is {Status}", sc.ServiceName, sc.Status);
                    return ServiceOperationResult.Create(true, "");
                }
                Log.Error(ex, "Exception toggling service {Name} state", sc.ServiceName);
                return ServiceOperationResult.Create(false, ex.InnerException?.Message ?? ex.Message);
            }
        }
    }
}
