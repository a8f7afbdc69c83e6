/*
 * Builds health and trust store reports for this File Store instance and its peers. For the local
 * instance, it reads certificate thumbprints and memory use from in-memory storage, loads the
 * matching certificates, and combines them with this instance's registry record. For the cluster
 * view, it gets the other registered instances, queries them through the API client, and adds a
 * placeholder entry for each instance that gave no usable answer. It then sorts the result so the
 * local entry sits among its peers.
 */
using Microsoft.Extensions.Options;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.HealthCheck;
using Dratavo.Connect.FileStoreService.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Dratavo.Connect.FileStoreService.Services;

public class HealthCheckService : IHealthCheckService
{
    private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    public static TimeSpan HealthCheckTimeout = TimeSpan.FromSeconds(30);

    private readonly FileStoreOptions fileStoreOptions;
    private readonly ICertificateService certificateService;
    private readonly CertificateInMemoryStorage certificateStorage;
    private readonly IServiceInstancesService serviceInstancesService;
    private readonly IFsApiClient apiClient;

    public HealthCheckService(
        IOptions<FileStoreOptions> options,
        ICertificateService certificateService,
        CertificateInMemoryStorage certificateStorage,
        IServiceInstancesService instancesService,
        IFsApiClient apiClient)
    {
        fileStoreOptions = options.Value;
        this.certificateService = certificateService;
        this.certificateStorage = certificateStorage;
        serviceInstancesService = instancesService;
        this.apiClient = apiClient;
    }

    /// <summary>
    /// The local health is computed first because its Address is the key used to exclude this
    /// instance from the peer list.
    /// </summary>
    public async Task<HealthCheckState[]> GetHealthCheckStateAsync(string authorization)
    {
        Log.Debug("health check service called");
        var myHealth = await GetInstanceHealthAsync();
        var otherInstances = await serviceInstancesService.GetAllButMeAsync(myHealth.Address!).ConfigureAwait(false);
        if (otherInstances.Count == 0)
        {
            return [myHealth];
        }

        // FQDNs are trimmed and de-duplicated without regard to case, so " node-a" and "NODE-A"
        // cause only one request.
        var instanceFqdns = otherInstances.Select(x => x.InstanceFqdn.Trim()).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        var otherInstancesStates = await apiClient.GetInstancesHealthAsync(authorization, instanceFqdns);
        // Answers are matched to registered instances by ComponentId, not by FQDN, so each
        // instance is covered once whether or not it answered.
        var responsesRetrievedFor = otherInstancesStates
            .Select(x => x.ComponentId)
            .ToHashSet();

        // Each registered instance whose ComponentId is missing from the answers gets a
        // placeholder marked "Not Available" with Status false. This includes instances whose
        // request failed and was filtered out by the client.
        var healthStateOthersNotResponses = otherInstances.Where(x => !responsesRetrievedFor.Contains(x.ComponentId))
            .Select(x => GenerateNotResponsiveHealthState(x.InstanceFqdn, x.ComponentId));
        
        // The sort by ComponentId puts the local entry in place among the others instead of always
        // last.
        return otherInstancesStates
            .Concat(healthStateOthersNotResponses)
            .Append(myHealth)
            .OrderBy(x => x.ComponentId)
            .ToArray();
    }

    /// <summary>
    /// Zero memory and an empty certificate list show that nothing was measured. They do not claim
    /// an actual reading.
    /// </summary>
    private static HealthCheckState GenerateNotResponsiveHealthState(string instanceFqdn, string componentId) => new()
    {
        CertificateList = [],
        Timestamp = DateTimeOffset.UtcNow,
        MemoryUsageInMb = 0,
        Status = false,
        ErrorMessage = "Not Available",
        Address = instanceFqdn,
        ComponentId = componentId,
        ComponentType = ComponentType.FileStoreService,
        Name = ComponentType.FileStoreService.ToString()
    };

    /// <summary>
    /// Combines a snapshot of thumbprints, memory and time with this instance's registry record and
    /// its loaded certificates.
    /// </summary>
    public async Task<HealthCheckState> GetInstanceHealthAsync()
    {
        Log.Debug("Health check service called");
        var myHealth = GetCurrentState();
        var certificatesDictionary = await GetCertificatesAsync(myHealth);
        var updated = ToHealthCheckState(await serviceInstancesService.GetMeAsync(), myHealth, certificatesDictionary);
        return updated;
    }

    /// <summary>
    /// The local trust store check runs against this process's own store, while the peers are asked
    /// over HTTPS with the same caller authorization.
    /// </summary>
    public async Task<TrustStoreCertificateState[]> GetTrustStoreCertificateStatesAsync(string authorization, string httpServerCertificateThumbprint, string httpRootCertificateThumbprint)
    {
        var thisInstance = await serviceInstancesService.GetMeAsync();
        var myState = GetTrustStoreCertificateState(thisInstance.InstanceFqdn, httpServerCertificateThumbprint, httpRootCertificateThumbprint);
        var autherizationHeader = authorization;

        var otherInstances = await serviceInstancesService.GetAllButMeAsync(thisInstance.InstanceFqdn).ConfigureAwait(false);
        if (otherInstances.Count == 0)
        {
            return [myState];
        }

        var instanceFqdns = otherInstances
            .Select(x => x.InstanceFqdn.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        var otherInstancesStates = await apiClient.GetInstancesTrustStoreCertificateStatesAsync(autherizationHeader, instanceFqdns, httpServerCertificateThumbprint, httpRootCertificateThumbprint);
        // This step relies on every returned state carrying a ComponentFqdn. The client's failed
        // states reuse the requested FQDN, so they normally match here.
        var responsesRetrievedFor = otherInstancesStates
            .Select(x => x.ComponentFqdn!.Trim())
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        // Matching is by trimmed FQDN without regard to case. It only adds failed entries for
        // registered instances whose FQDN is absent from the returned set.
        var failedStates = otherInstances.Where(x => !responsesRetrievedFor.Contains(x.InstanceFqdn?.Trim()))
            .Select(x => new TrustStoreCertificateState
            {
                ComponentFqdn = x.InstanceFqdn,
                ComponentType = ComponentType.FileStoreService,
                IsPresentInTrustStore = false,
                RequestFailed = true
            });

        return otherInstancesStates
            .Concat(failedStates)
            .Append(myState)
            .OrderBy(x => x.ComponentFqdn)
            .ToArray();
    }

    public async Task<TrustStoreCertificateState> GetInstanceTrustStoreCertificateStateAsync(string httpServerCertificateThumbprint, string httpRootCertificateThumbprint)
    {
        var myDetails = await serviceInstancesService.GetMeAsync();
        return GetTrustStoreCertificateState(myDetails.InstanceFqdn, httpServerCertificateThumbprint, httpRootCertificateThumbprint);
    }

    /// <summary>
    /// RequestFailed is left at its default here because the check runs locally and makes no remote
    /// request.
    /// </summary>
    private TrustStoreCertificateState GetTrustStoreCertificateState(
        string componentFqdn,
        string httpServerCertificateThumbprint,
        string httpRootCertificateThumbprint) => new()
    {
        ComponentFqdn = componentFqdn,
        ComponentType = ComponentType.FileStoreService,
        IsPresentInTrustStore = certificateService.AreHttpCertificatesInTrustStore(httpServerCertificateThumbprint, httpRootCertificateThumbprint)
    };

    private UpdateHealthDto GetCurrentState() => new()
    {
        HttpsCertificateThumbprint = certificateStorage.HttpServerCertificateThumbprint,
        RootCertificateThumbprint = certificateStorage.HttpRootCertificateThumbprint,
        MemoryUsageInBytes = HealthCheckState.GetMemoryUsageInBytes(),
        Timestamp = DateTimeOffset.UtcNow
    };

    /// <summary>
    /// Each thumbprint maps to its certificate type, both for Http. If the server and root
    /// thumbprints are equal, the second indexer assignment overwrites the first, so that
    /// certificate is labeled root.
    /// </summary>
    private async Task<Dictionary<string, CertificateData>> GetCertificatesAsync(UpdateHealthDto healthDto)
    {
        var thumbprintTypeMap = new Dictionary<string, (CertificateType Type, Protocol Protocol)>
        {
            [healthDto.HttpsCertificateThumbprint] = (CertificateType.server, Protocol.Http),
            [healthDto.RootCertificateThumbprint] = (CertificateType.root, Protocol.Http)
        };

        var certs = await certificateService.GetCertificatesAsync(thumbprintTypeMap.Keys.ToArray()).ConfigureAwait(false);
        // The lookup by returned thumbprint assumes the service only returns certificates whose
        // thumbprints were requested. Otherwise the indexer throws KeyNotFoundException.
        return certs.ToDictionary(x => x.Thumbprint, x =>
        {
            var (type, protocol) = thumbprintTypeMap[x.Thumbprint];
            return x.MapToCertificateData(ComponentType.FileStoreService, type, protocol, fileStoreOptions.PortHttps, certificateStorage.CertificateFromTrustStore);
        });
    }

    /// <summary>
    /// Status is always true here, since reaching this code means the local instance is running.
    /// Unreachable peers get their false status from GenerateNotResponsiveHealthState.
    /// </summary>
    private static HealthCheckState ToHealthCheckState(
        DataAccess.Models.ServiceInstance x,
        UpdateHealthDto currentHealthDto,
        Dictionary<string, CertificateData> allCertificates) => new()
    {
        CertificateList = allCertificates.Values.ToList(),
        Timestamp = currentHealthDto.Timestamp,
        MemoryUsageInMb = currentHealthDto.MemoryUsageInBytes.BytesToMegabytes(),
        Status = true,
        Address = x.InstanceFqdn,
        ComponentId = x.ComponentId!,
        ComponentType = ComponentType.FileStoreService,
        Name = $"{nameof(ComponentType.FileStoreService)}"
    };
}
