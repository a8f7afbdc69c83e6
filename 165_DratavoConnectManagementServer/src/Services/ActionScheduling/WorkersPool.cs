/*
 * Runs one loop that bounds concurrent processing with a semaphore sized from the configured
 * worker count and the resource monitor. Each slot is taken before a dequeue and given back when
 * nothing is dequeued, when starting a worker fails, or when the worker task finishes. Run starts
 * the loop, and Dispose cancels the token, so the loop stops at its next check.
 */
using Serilog;
using Dratavo.Connect.ManagementServer.Services.ResourceManagement;
using Dratavo.Connect.Telemetry;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling
{
  public class WorkersPool : IDisposable
  {
    private static readonly ILogger Log = Serilog.Log.ForContext<WorkersPool>();

    private ActionSchedulerConfig config;
    private CancellationTokenSource cancellationTokenSource;
    private IActionQueueContainersProvider containersProvider;
    private ActionSchedulerTeleHub teleHub;
    private SemaphoreSlim workerLimiter;
    private Task mainTask;

    public WorkersPool(
      ActionSchedulerConfig config,
      IResourceMonitor resourceMonitor,
      IActionQueueContainersProvider containersProvider,
      ActionSchedulerTeleHub teleHub
      )
    {
      this.config = config;
      this.containersProvider = containersProvider;

      this.cancellationTokenSource = new CancellationTokenSource();
      this.teleHub = teleHub;

      var workersCount = 
        config.WorkersCountCalculated(
          containersProvider.WorkerRelatedResourceTypeIds,
          resourceMonitor
        );

      // Report the max number of workers to the tele hub
      this.teleHub?.SetWorkersTotalCount(workersCount);

      // The initial count equals the worker count, and each Release returns one previously taken
      // slot.
      this.workerLimiter = new SemaphoreSlim(workersCount);
    }

    public void Dispose()
    {
      cancellationTokenSource.Cancel();
    }

    public void Run()
    {
      // The token only stops the start if it is already cancelled; after that, the loop checks it
      // itself.
      mainTask = Task.Run(MainWorkerLoopAsync, cancellationTokenSource.Token);
    }

    private async Task MainWorkerLoopAsync()
    {
      while (!cancellationTokenSource.IsCancellationRequested)
      {
        IDequeueResult dequeueResult = null;

        // The wait takes no token, so a loop blocked here with all workers busy does not react to
        // cancellation until a slot frees up.
        await workerLimiter.WaitAsync();
        try
        {
          dequeueResult =
            await containersProvider.GetNextAsync(cancellationTokenSource.Token);

          if (dequeueResult == null)
          {
            // Release the semaphore and continue to the next request.
            // It is also possible, that the dequeue function did something
            // during the dequeue process like cleaning of stale requests.
            workerLimiter.Release();
            continue;
          }

          var stopwatch = teleHub?.StartActionProcessing();

          // The worker task is not awaited; it now owns the slot and releases it in its finally
          // block.
          _ = Task.Run(
            () => WorkerTaskBodyAsync(dequeueResult, stopwatch)
          );
        }
        catch (Exception ex)
        {
          Log.Error(ex, "Failed to start a task to process a container");
          
          teleHub?.CountFailures();

          // No worker task took the slot, so it is given back here to keep the count balanced.
          workerLimiter.Release();
        }
      }
    }

    private async Task WorkerTaskBodyAsync(
      IDequeueResult dequeueResult,
      ITelemetryStopwatch stopwatch
      )
    {
      try
      {
        // Errors are logged and counted but not rethrown, so a failing container affects neither
        // the loop nor the other workers.
        await dequeueResult.ProcessAsync();

        Log.Debug("Processed: {dequeueResult}", dequeueResult.ToString());
      }
      catch(Exception ex)
      {
        Log.Error(
          ex, 
          "Failed to process a container: {ActionQueueContainer}", 
          dequeueResult.ToString()
        );

        teleHub?.CountFailures();
      }
      finally
      {
        stopwatch?.Dispose();

        workerLimiter.Release();
      }
    }
  }
}
