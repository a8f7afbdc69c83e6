/*
 * Watches and controls Windows services, working through WMI and ServiceController objects.
 * RegisterServicesAsync finds services by name pattern and caches a controller for each one in the
 * controllers dictionary. ToggleServiceStateAsync, StartService and StopService all use that
 * cache; the start and stop methods also add services they find by exact name.
 * InitServiceEventListener must run before StartServiceEventListenerAsync or
 * StopServiceEventListenerAsync, because those use the watcher it creates. Each WMI modification
 * event is reduced to a ServiceEvent, raised only when a service's State value changes.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.ServiceProcess;
using System.Threading.Tasks;

namespace Dratavo.Connect.Installer.Common.Services
{
    using static RobustServiceStarter;
    
    [SupportedOSPlatform(nameof(OSPlatform.Windows))]
    public class WatchdogWindowsService : IWatchdogService
    {
        /// <summary>
        /// Raised from the WMI event thread with the service's new state.
        /// </summary>
        public event IWatchdogService.ServiceEventArgs? ServiceEvent;

        public async Task<List<ServiceDescription>> RegisterServicesAsync(List<string> serviceNamePatterns)
        {
            try
            {
                var connectServices = WMIServiceHelper.GetServiceDescriptions(serviceNamePatterns, true);
                foreach (ServiceDescription serviceDescription in connectServices)
                {
                    var serviceController = new ServiceController(serviceDescription.ServiceName);
                    // The indexer replaces any controller already cached under the same name, so
                    // registering again does not throw.
                    controllers[serviceDescription.ServiceName] = serviceController;
                }

                return connectServices;
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to register services");
                // On failure the caller gets an empty list, but controllers added before the
                // exception stay cached.
                return [];
            }
        }
        
        private ManagementEventWatcher? watcher;
        
        public void InitServiceEventListener(IEnumerable<string> serviceNames)
        {
            watcher = WMIServiceHelper.CreateServiceEventWatcher(serviceNames);
            watcher.EventArrived += ProcessServiceEvent;
        }

        public async Task StartServiceEventListenerAsync() => watcher!.Start();

        public async Task StopServiceEventListenerAsync() => watcher!.Stop();

        private void ProcessServiceEvent(object sender, EventArrivedEventArgs e)
        {
            try
            {
                var targetInstance = (ManagementBaseObject)e.NewEvent["TargetInstance"];
                var previousInstance = (ManagementBaseObject)e.NewEvent["PreviousInstance"];
                var newState = targetInstance["State"]?.ToString();
                var oldState = previousInstance["State"]?.ToString();

                // The comparison ignores case, and events that change other properties but not
                // State raise nothing.
                if (string.Equals(newState, oldState, StringComparison.OrdinalIgnoreCase) == false)
                {
                    // Name, display name and path are read from the previous snapshot, while the
                    // reported state comes from the new one.
                    var name = previousInstance["Name"]?.ToString();
                    var displayName = previousInstance["DisplayName"]?.ToString();
                    var pathName = previousInstance["PathName"]?.ToString();
                    Log.Information("Service '{ServiceName}' state changed from '{OldState}' to '{NewState}'", name, oldState, newState);
                    ServiceEvent?.Invoke(new ServiceDescription(name!, displayName, newState!, pathName));
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed so that one bad event does not escape the
                // WMI event handler.
                Log.Error(ex, "Error handling WMI event");
            }
        }

        public async Task<Dictionary<string, ServiceDescription>> GetServiceDescriptionsAsync(ICollection<string> query) =>
            await Task.Run(() => GetServiceDescriptions(query));
        
        public Dictionary<string, ServiceDescription> GetServiceDescriptions(ICollection<string> query)
        {
            try
            {
                var connectServices = WMIServiceHelper.GetServiceDescriptions(query, false);
                // A duplicate ServiceName makes ToDictionary throw, which the catch below turns
                // into an empty dictionary.
                return connectServices.ToDictionary(x => x.ServiceName);
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to get services");
                return new Dictionary<string, ServiceDescription>();
            }
        }
        
        public async Task<Dictionary<string, ServiceDescription>> GetConnectServicesAsync() =>
            await GetServiceDescriptionsAsync(["SOTICONNECT%"]);

        public async Task<Dictionary<string, ServiceDescription>> GetConnectPaServicesAsync() =>
            await GetServiceDescriptionsAsync(["SOTICONNECTPA%"]);

        public async Task<ServiceOperationResult> ToggleServiceStateAsync(string serviceName)
        {
            try
            {
                // Only registered services can be toggled; unlike StartService and StopService,
                // this method does not search for unknown names.
                if (controllers.TryGetValue(serviceName, out var controller))
                {
                    return await RobustServiceStarter.ToggleServiceStateAsync(controller);
                }

                return ServiceOperationResult.Create(false, $"Service {serviceName} not found");
            }
            catch (Exception e)
            {
                // These Win32 codes are "service already running" and "service not active",
                // meaning the service is already in the requested state, so they are reported as
                // success.
                if (e.InnerException is Win32Exception { NativeErrorCode: 1056 or 1062 })//sometimes it fails even if the service started.
                {
                    return ServiceOperationResult.Create(true, "");
                }
                return ServiceOperationResult.Create(false, e.InnerException?.Message ?? e.Message);
            }
        }

        public ServiceOperationResult StopService(string serviceName)
        {
            if (controllers.TryGetValue(serviceName, out var controller) == false)
            {
                // Searches all installed services by exact service name and caches the match for
                // later calls.
                controller = ServiceController.GetServices().FirstOrDefault(x => x.ServiceName == serviceName);
                if (controller != null) controllers[serviceName] = controller;
            }

            if (controller == null)
            {
                return ServiceOperationResult.Create(false, $"Service {serviceName} not found");
            }

            // Refresh drops the controller's cached status so the stop decision uses the current
            // state.
            controller.Refresh();
            StopServiceIfRunning(controllers[serviceName]);
            return ServiceOperationResult.Create(true, "");
        }

        public ServiceOperationResult StartService(string serviceName)
        {
            if (controllers.TryGetValue(serviceName, out var controller) == false)
            {
                controller = ServiceController.GetServices().FirstOrDefault(x => x.ServiceName == serviceName);
                if (controller != null) controllers[serviceName] = controller;
            }

            if (controller == null)
            {
                return ServiceOperationResult.Create(false, $"Service {serviceName} not found");
            }

            controller.Refresh();
            return StartAndConfirm(controller);
        }

        private readonly Dictionary<string, ServiceController> controllers = new Dictionary<string, ServiceController>();

        private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);
    }
}
