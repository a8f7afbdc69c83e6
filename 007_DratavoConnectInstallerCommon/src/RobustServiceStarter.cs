using System.ComponentModel;
using System.Diagnostics;
namespace Dratavo.Connect.Installer.Common;

[SupportedOSPlatform("Windows")]
public class RobustServiceStarter
{
    /// <summary>
    /// 60 000 ms. This limits both the wait for a stop and the start confirmation loop.
    /// </summary>
    private const int MAXMSTOWAIT = 1000 * 60;

    private static readonly ILogger Log = Serilog.Log.ForContext(typeof(RobustServiceStarter));

    /// <summary>
    ///     Tries to start a service and confirms that it stays running.
    ///     Can take 60 seconds at max if the service doesn't fail to start.
    ///     Most effective if the service is set to Manual start-up mode to
    ///     The SCM doesn't restart and another attempt to start manually.
    /// </summary>
    public static ServiceOperationResult StartAndConfirm(ServiceController sc)
    {
        // For upgrade scenarios we need to stop the service if its running.
        // This can take time for SCM (Service Control Manager) to actually stop a servce.
        // We give wait for max 60 seconds.
        if (StopServiceIfRunning(sc) == false)
        {
            return ServiceOperationResult.Create(false,
                $"{sc.ServiceName} was already running but cannot be stopped within {MAXMSTOWAIT} ms");
        }

        Log.Debug("Starting {ScDisplayName}...", sc.DisplayName);
        try
        {
            var stopwatch = new Stopwatch();
            stopwatch.Start();

            // Set once the status leaves Stopped. Only after that is a return to Stopped a
            // failure, because right after Start() the status may still read Stopped.
            var movedOff1 = false;

            //if service already started we should have exited earlier. No build here.
            sc.Start();
            Log.Debug(" Start() called");

            // Polls about every 10 ms and succeeds on the first Running it sees.
            while (stopwatch.ElapsedMilliseconds < MAXMSTOWAIT)
            {
                // will wait at most for a total of MAXMSTOWAIT ms
                Thread.Sleep(10);
                // Status is cached by ServiceController and changes only after Refresh.
                sc.Refresh();

                ServiceControllerStatus currentState = sc.Status;

                if (currentState == ServiceControllerStatus.Running)
                {
                    Log.Debug(" Running!");
                    return ServiceOperationResult.Create(true, "");
                }

                // moving off Stopped is noted the first time the status changes
                if (!movedOff1 && currentState != ServiceControllerStatus.Stopped)
                {
                    Log.Debug(" Status changed to {ServiceControllerStatus}", currentState);
                    movedOff1 = true;
                }

                if (movedOff1 && currentState == ServiceControllerStatus.Stopped)
                {
                    Log.Debug(" Service has stopped.");
                    return ServiceOperationResult.Create(false, sc.DisplayName + " started then stopped.");
                }
            }

            return ServiceOperationResult.Create(false,
                $"{sc.DisplayName} did not start within {MAXMSTOWAIT} milliseconds");
        }
        catch (Exception e)
        {
            Log.Error(e, " Could not start service {ScDisplayName}", sc.DisplayName);
            return ServiceOperationResult.Create(false, e.Message);
        }
    }

    /// <summary>
    /// Only a Running service is stopped. Every other status, including pending ones, returns true
    /// at once. WaitForStatus throws after 60 s, which gives false.
    /// </summary>
    public static bool StopServiceIfRunning(ServiceController sc)
    {
        try
        {
            if (sc.Status == ServiceControllerStatus.Running)
            {
                Log.Debug("Stopping {ScDisplayName}...", sc.DisplayName);
                sc.Stop();
                Log.Debug(" Stop() called");

                //should return true if stopped, else throws TimeoutException
                sc.WaitForStatus(ServiceControllerStatus.Stopped,
                    TimeSpan.FromMilliseconds(MAXMSTOWAIT));

                Log.Debug(" Stoppped! ");
            }

            return true;
        }
        catch (Exception e)
        {
            Log.Error(e, "Could not stop service {ScDisplayName}", sc.DisplayName);
            return false;
        }
    }

    /// <summary>
    /// Flips only between Stopped and Running. Pending states are logged and reported as success
    /// without action. It returns once Start or Stop is requested and does not wait for the new
    /// state.
    /// </summary>
    public static async Task<ServiceOperationResult> ToggleServiceStateAsync(ServiceController sc)
    {
        try
        {
            sc.Refresh();

            // When we call StartService or StopService, the service might take a while to switch state
            // SCM may reject new operations on a service that is in a middle of starting/stopping
            switch (sc.Status)
            {
                case ServiceControllerStatus.Stopped:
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

                default:
                    Log.Information("Service {Name} has pending action. Current status is {Status}", sc.ServiceName,
                        sc.Status);
                    break;
            }

            return ServiceOperationResult.Create(true,"");
        }
        catch (Exception e)
        {
            // These two native error codes on the inner Win32Exception are logged as a pending
            // action and reported as success. Other failures return the inner message when there
            // is one.
            bool accessedInWrongWay = e.InnerException is Win32Exception { NativeErrorCode: 1056 or 1062 };

            if (accessedInWrongWay) //Service is already started or Service stopped or it was not accessed in wrong way
            {
                Log.Information("Service {Name} has pending action. Current status is {Status}", sc.ServiceName,
                    sc.Status);
                return ServiceOperationResult.Create(true,"");
            }

            Log.Error(e, "Exception toggling service {Name} state", sc.ServiceName);
            return ServiceOperationResult.Create(false, e.InnerException?.Message ?? e.Message);
        }
    }
}
