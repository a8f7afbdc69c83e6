/*
 * Windows implementation of the watchdog that works through WMI queries and ServiceController
 * instances. RegisterServicesAsync has to run first: it caches one controller per found service,
 * and start, stop and toggle act only on cached names, returning a failed result for any other
 * name. InitServiceEventListener must come before the listener start and stop methods. The WMI
 * watcher then raises ServiceEvent whenever a service's State value changes. The query methods run
 * a WMI lookup and return an empty dictionary on any error.
 */
using System.ComponentModel;
using System.Management;
using System.Runtime.Versioning;
using System.ServiceProcess;

using System.Reflection;
using Serilog;

namespace Dratavo.IoT.Installer.Common.Services;

[SupportedOSPlatform("Windows")]
public class WatchdogWindowsService : IWatchdogService
{
    private ManagementEventWatcher? watcher;
    /// <summary>
    /// Cached controllers keyed by service name. Registering the same name again replaces its
    /// controller.
    /// </summary>
    private readonly Dictionary<string, ServiceController> controllers = new();
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodInfo.GetCurrentMethod()!.DeclaringType);

    public event IWatchdogService.ServiceEventArgs? ServiceEvent;

    /// <summary>
    /// Errors are logged and give an empty list. Controllers added before the error stay cached.
    /// </summary>
    public async Task<List<ServiceDescription>> RegisterServicesAsync(List<string> serviceNamePatterns)
    {
        try
        {
            var services = WMIServiceHelper.GetServiceDescriptions(serviceNamePatterns, withPaths: true);
            foreach (var serviceDesc in services)
            {
                var controller = new ServiceController(serviceDesc.ServiceName);
                this.controllers[serviceDesc.ServiceName] = controller;
            }

            return services;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to register services");
            return [];
        }
    }

    public void InitServiceEventListener(IEnumerable<string> serviceNames)
    {
        // Start and stop of the listener dereference watcher, so calling them before this method
        // throws a NullReferenceException.
        watcher = WMIServiceHelper.CreateServiceEventWatcher(serviceNames);
        watcher.EventArrived += ProcessServiceEvent;
    }

    public async Task StartServiceEventListenerAsync()
    {
        watcher!.Start();
    }

    public async Task StopServiceEventListenerAsync()
    {
        watcher!.Stop();
    }

    private void ProcessServiceEvent(object sender, EventArrivedEventArgs e)
    {
        try
        {
            // Both the new and previous WMI instances are read, and an event is raised only when
            // State differs, compared ignoring case.
            var newWmiObject = (ManagementBaseObject)e.NewEvent["TargetInstance"];
            var oldWmiObject = (ManagementBaseObject)e.NewEvent["PreviousInstance"];

            var newState = newWmiObject["State"]?.ToString();
            var oldState = oldWmiObject["State"]?.ToString();

            if (!string.Equals(newState, oldState, StringComparison.OrdinalIgnoreCase))
            {
                var serviceName = oldWmiObject["Name"]?.ToString();
                var displayName = oldWmiObject["DisplayName"]?.ToString();
                var path = oldWmiObject["PathName"]?.ToString();
                Log.Information("Service '{ServiceName}' state changed from '{OldState}' to '{NewState}'", serviceName, oldState, newState);

                this.ServiceEvent?.Invoke(new ServiceDescription(serviceName, displayName, newState, path));
            }
        }
        catch (Exception exception)
        {
            // Errors are logged and not rethrown from the WMI event handler.
            Log.Error(exception, "Error handling WMI event");
        }
    }

    public async Task<Dictionary<string, ServiceDescription>> GetServiceDescriptionsAsync(ICollection<string> query)
    {
        try
        {
            return await Task.Run(() =>
            {
                var services = WMIServiceHelper.GetServiceDescriptions(query);
                // A duplicate service name would make ToDictionary throw, and the catch turns that
                // into an empty dictionary.
                return services.ToDictionary(x => x.ServiceName);
            });
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to get services");

            return new Dictionary<string, ServiceDescription>();
        }
    }

    public async Task<Dictionary<string, ServiceDescription>> GetConnectServicesAsync()
    {
        var queryString = new string[] { "SOTICONNECT%" };
        return await GetServiceDescriptionsAsync(queryString);
    }

    public async Task<Dictionary<string, ServiceDescription>> GetConnectPaServicesAsync()
    {
        var queryString = new string[] { "SOTICONNECTPA%" };
        return await GetServiceDescriptionsAsync(queryString);
    }

    public async Task<ServiceOperationResult> ToggleServiceStateAsync(string serviceName)
    {
        try
        {
            if (this.controllers.TryGetValue(serviceName, out var serviceController))
            {
                return await RobustServiceStarter.ToggleServiceStateAsync(serviceController);
            }
            return ServiceOperationResult.Create(success: false, errors: $"Service {serviceName} not found");
        }
        catch (Exception ex)
        {
            // An inner Win32Exception with these codes counts as success. Any other error returns
            // the inner message, or the outer one when there is no inner exception.
            if (ex.InnerException is Win32Exception { NativeErrorCode: 1056 or 1062 })
            {
                /*
                 ERROR_SERVICE_ALREADY_RUNNING (1056)
                 ERROR_SERVICE_NOT_ACTIVE (1062)
                */
                return ServiceOperationResult.Create(success: true);
            }
            return ServiceOperationResult.Create(success: false, errors: ex.InnerException?.Message ?? ex.Message);
        }
    }

    public ServiceOperationResult StopService(string serviceName)
    {
        if (this.controllers.TryGetValue(serviceName, out var controller))
        {
            // Refresh updates the cached status before it is acted on. A registered name reports
            // success whatever the stop call did.
            controller.Refresh();
            RobustServiceStarter.StopServiceIfRunning(this.controllers[serviceName]);
            return ServiceOperationResult.Create(success: true);
        }
        return ServiceOperationResult.Create(success: false, errors: $"Service {serviceName} not found");
    }

    public ServiceOperationResult StartService(string serviceName)
    {
        if (this.controllers.TryGetValue(serviceName, out var controller))
        {
            controller.Refresh();
            // The result of StartAndConfirm is returned unchanged, and callers check its Success
            // flag.
            return RobustServiceStarter.StartAndConfirm(controller);
        }
        return ServiceOperationResult.Create(success: false, errors: $"Service {serviceName} not found");
    }
}
