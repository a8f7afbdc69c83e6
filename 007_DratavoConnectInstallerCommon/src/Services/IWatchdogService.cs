
/*
 * Registers services from name patterns, watches them through an event listener, and starts, stops
 * or toggles them by name. The listener's names are set by InitServiceEventListener, apart from
 * its async start and stop; ServiceEvent hands ServiceDescription values to subscribers.
 */
namespace Dratavo.Connect.Installer.Common.Services;

public interface IWatchdogService
{
    event ServiceEventArgs ServiceEvent;

    Task<List<ServiceDescription>> RegisterServicesAsync(List<string> serviceNamePatterns);
    void InitServiceEventListener(IEnumerable<string> serviceNames);

    Task StartServiceEventListenerAsync();
    Task StopServiceEventListenerAsync();

    Task<ServiceOperationResult> ToggleServiceStateAsync(string serviceName);

    Task<Dictionary<string, ServiceDescription>> GetServiceDescriptionsAsync(ICollection<string> query);
    Dictionary<string, ServiceDescription> GetServiceDescriptions(ICollection<string> query);

    Task<Dictionary<string, ServiceDescription>> GetConnectServicesAsync();
    Task<Dictionary<string, ServiceDescription>> GetConnectPaServicesAsync();

    ServiceOperationResult StopService(string serviceName);
    ServiceOperationResult StartService(string serviceName);

    /// <summary>
    /// Signature of ServiceEvent handlers, which receive the ServiceDescription directly.
    /// </summary>
    public delegate void ServiceEventArgs(ServiceDescription sd);
}
