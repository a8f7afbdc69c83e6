using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Dratavo.XTSocket.Common.Iam.Interfaces;
using Dratavo.XTSocket.Iam.Core;
using Dratavo.XTSocket.Iam.Interfaces;
using Dratavo.XTSocket.Iam.Model;
using IamType = Dratavo.XTSocket.Iam.Model.IAM;

namespace Dratavo.XTSocket.Iam.Collectors;

/// <summary>
/// Collects application information including crashes and last opened time
/// </summary>
internal sealed class AppCollector : ICollector, IDisposable
{
    private readonly ILastOpenedApi _lastOpenedApi;
    private readonly ILogger<AppCollector> _logger;
    private readonly EventDispatcher _eventDispatcher;
    private bool _disposed;
    /// <summary>
    /// Set to 1 while the handlers are attached. Interlocked keeps concurrent starts from attaching
    /// twice.
    /// </summary>
    private int _crashesStarted;
    private int _lastOpenedStarted;

    public AppCollector(ILastOpenedApi lastOpenedApi, EventDispatcher eventDispatcher, ILogger<AppCollector>? logger = null)
    {
        _logger = logger ?? NullLogger<AppCollector>.Instance;
        _eventDispatcher = eventDispatcher;
        _lastOpenedApi = lastOpenedApi;
    }

    /// <summary>
    /// Starts the App Collector.
    /// Starts monitoring for IAM requests.
    /// </summary>
    public Task Start(IamType iam)
    {
        switch (iam)
        {
            case IamType.CRASHES:
                StartCrashes();
                break;
            case IamType.LAST_OPENED:
                StartLastOpened();
                break;
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Collector doesn't provide any platform specific persistent /persistent drill down details.
    /// It returns null by default.
    /// </summary>
    public CollectorResult? Collect(IamType iam)
    {
        return null;
    }

    /// <summary>
    /// Stop the App Collector.
    /// Dispose monitors.
    /// </summary>
    public Task Stop(IamType iam)
    {
        switch (iam)
        {
            case IamType.CRASHES:
                StopCrashes();
                break;
            case IamType.LAST_OPENED:
                StopLastOpened();
                break;
        }
        return Task.CompletedTask;
    }

    private void StartCrashes()
    {
        // Only the call that moves 0 to 1 attaches the handlers; repeat calls do nothing until
        // stopped.
        if (Interlocked.CompareExchange(ref _crashesStarted, 1, 0) != 0)
        {
            return;
        }

        // These are process-wide static events, so they must be detached in StopCrashes or this
        // instance stays reachable.
        AppDomain.CurrentDomain.UnhandledException += AppDomainExceptionHandler;
        TaskScheduler.UnobservedTaskException += TaskExceptionHandler;
    }

    private void StartLastOpened()
    {
        if (Interlocked.CompareExchange(ref _lastOpenedStarted, 1, 0) != 0)
        {
            return;
        }

        // The handler is attached before Start so the first event is not lost.
        _lastOpenedApi.LastOpenedEvent += DispatchLastOpened;
        _lastOpenedApi.Start();
    }

    private void StopCrashes()
    {
        // Removing a handler that is not attached does nothing, so Stop is harmless before Start.
        AppDomain.CurrentDomain.UnhandledException -= AppDomainExceptionHandler;
        TaskScheduler.UnobservedTaskException -= TaskExceptionHandler;

        // Resets the flag so a later Start can attach again.
        Interlocked.Exchange(ref _crashesStarted, 0);
    }

    private void StopLastOpened()
    {
        // The source is stopped before the handler is detached, so no event arrives without a
        // handler.
        _lastOpenedApi.Stop();
        _lastOpenedApi.LastOpenedEvent -= DispatchLastOpened;

        Interlocked.Exchange(ref _lastOpenedStarted, 0);
    }

    /// <summary>
    /// Handle exception and dispatch the result to the EventDispatcher.
    /// </summary>
    /// <param name="e"></param>
    private void HandleException(Exception e)
    {
        // Subscribers get the exception itself; EventProcessor turns it into Message, Cause and
        // Stacktrace.
        _eventDispatcher.Dispatch(new CollectorResult.Data(IamType.CRASHES, e));
        _logger.LogDebug(e, "AppCollector: Unhandled exception occurred.");
    }

    /// <summary>
    /// Handle application domain unhandled exceptions.
    /// </summary>
    private void AppDomainExceptionHandler(object sender, UnhandledExceptionEventArgs args)
    {
        // ExceptionObject may not be an Exception; then null is dispatched, and EventProcessor
        // drops it.
        HandleException(args.ExceptionObject as Exception);
    }

    /// <summary>
    /// Handle task unhandled exceptions.
    /// </summary>
    private void TaskExceptionHandler(object sender, UnobservedTaskExceptionEventArgs args)
    {
        HandleException(args.Exception);
    }
    
    /// <summary>
    /// Dispatch the last opened time to the EventDispatcher and log it.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="lastOpened"></param>
    private void DispatchLastOpened(object sender, string lastOpened)
    {
        _eventDispatcher.Dispatch(new CollectorResult.Data(IamType.LAST_OPENED, lastOpened));
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }
        
        // Dispose detaches from both sources whether or not they were started.
        StopCrashes();
        StopLastOpened();

        _disposed = true;
    }
}
