/*
 * Builds health reports for this FS instance and for every other registered instance.
 * GetInstanceHealthAsync combines the certificate thumbprints held in memory, the process memory
 * usage and the database row for this instance, and adds public certificate data looked up by
 * thumbprint. GetHealthCheckStateAsync starts from that local state and asks the API client for
 * the health of the other instances. It then adds a "Not Available" placeholder for each
 * registered instance whose component ID got no answer and returns everything sorted by component
 * ID.
 */
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.Options;
using Serilog;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.Common.HealthCheck;
using Dratavo.IoT.FileStoreService.DataAccess.Models;
using Dratavo.IoT.FileStoreService.Extensions;
using Dratavo.IoT.FileStoreService.Options;

namespace Dratavo.IoT.FileStoreService.Services
{
    public class HealthCheckService(IOptions<FileStoreOptions> options,
        ICertificateService certificateService,
        CertificateInMemoryStorage certificateStorage,
        IServiceInstancesService instancesService,
        IFsApiClient apiClient)
        : IHealthCheckService
    {
        private readonly FileStoreOptions fileStoreOptions = options.Value;
        private readonly ICertificateService certificateService = certificateService;
        private readonly CertificateInMemoryStorage certificateStorage = certificateStorage;
        private readonly IServiceInstancesService serviceInstancesService = instancesService;
        private readonly IFsApiClient apiClient = apiClient;
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);
        public static TimeSpan HealthCheckTimeout = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Retrieves the health state of all instances in the service.
        /// </summary>
        /// <param name="authorization"></param>
        /// <returns>An array of the current health.</returns>
        public async Task<HealthCheckState[]> GetHealthCheckStateAsync(string authorization)
        {
            Log.Debug("health check service called");
            var myHealth = await GetInstanceHealthAsync();
            // Other instances are filtered by this instance's address as well as its component ID,
            // so a row sharing either value with this instance is not queried.
            var otherInstances = await serviceInstancesService.GetAllButMeAsync(myHealth.Address)
                .ConfigureAwait(false);
            
            // With no other instances registered, only the local state is returned and no HTTP
            // calls are made.
            if (otherInstances.Count == 0)
            {
                return [myHealth];
            }

            // Call each other instance to retrieve their health
            var instanceFqdns = otherInstances.Select(x => x.InstanceFqdn).Distinct().ToList();
            // Duplicate FQDNs are requested once, but answers are matched back to rows by
            // component ID; a row whose component ID did not come back from its FQDN is reported
            // as not responsive.
            var instances = await apiClient.GetInstancesHealthAsync(authorization, instanceFqdns);

            var responsesRetrievedFor = instances.Select(x => x.ComponentId).ToHashSet();
            // Example: rows A and B exist and only A answers, so the result holds A's reported
            // state, a placeholder for B with Status false, and the local state, ordered by
            // component ID.
            var missingInstances = otherInstances
                .Where(x => !responsesRetrievedFor.Contains(x.ComponentId))
                .Select(x => GenerateNotResponsiveHealthState(x.InstanceFqdn, x.ComponentId));

            // Responses are kept as returned, even when their component ID matches no row, because
            // only the missing side is computed.
            return instances.Concat(missingInstances).Append(myHealth).OrderBy(x => x.ComponentId).ToArray();
        }

        private static HealthCheckState GenerateNotResponsiveHealthState(string instanceFqdn, string componentId)
        {
            // The placeholder carries no certificates, zero memory and the current time, so its
            // timestamp shows when the check ran, not when the instance was last seen.
            return new HealthCheckState
            {
                CertificateList = [],
                Timestamp = DateTimeOffset.UtcNow,
                MemoryUsageInMb = 0,
                Status = false,
                ErrorMessage = "Not Available",
                Address = instanceFqdn,
                ComponentId = componentId,
                ComponentType = ComponentType.RestApi,
                Name = ComponentType.RestApi.ToString()
            };
        }
        /// <summary>
        /// Retrieves the current state including memory usage, http certificate in use and its status.
        /// </summary>
        /// <returns>The current state.</returns>
        public async Task<HealthCheckState> GetInstanceHealthAsync()
        {
            Log.Debug("Health check service called");
            var myHealth = GetCurrentState();
            var certificatesDictionary = await GetCertificatesAsync(myHealth);

            // The database row for this instance supplies address and component ID, while the
            // in-memory snapshot supplies timestamp, memory and certificates.
            var singleResult = ToHealthCheckState(await serviceInstancesService.GetMeAsync(), myHealth, certificatesDictionary);
            
            return singleResult;
        }

        private UpdateHealthDto GetCurrentState()
        {
            return new UpdateHealthDto
            {
                HttpsCertificateThumbprint = certificateStorage.HttpServerCertificateThumbprint,
                RootCertificateThumbprint = certificateStorage.HttpRootCertificateThumbprint,
                MemoryUsageInBytes = HealthCheckState.GetMemoryUsageInBytes(),
                Timestamp = DateTimeOffset.UtcNow
            };
        }

        private async Task<Dictionary<string, CertificateData>> GetCertificatesAsync(UpdateHealthDto healthDto)
        {
            // Each thumbprint is tied to its certificate type, so the two thumbprints must differ
            // or the initializer throws on the duplicate key.
            var thumbprintTypeMap = new Dictionary<string, (CertificateType CertType, Protocol Protocol)>
            {
                { healthDto.HttpsCertificateThumbprint, (CertificateType.Https, Protocol.Http) },
                { healthDto.RootCertificateThumbprint, (CertificateType.Root, Protocol.Http) }
            };

            var certificatesData = await certificateService.GetCertificatesPublicPortionAsync(thumbprintTypeMap.Keys.ToArray())
                .ConfigureAwait(false);
            // Results are keyed by thumbprint, and type and protocol are recovered from the map;
            // every entry is mapped with the local HTTPS port and the storage's
            // certificate-from-trust-store value.
            return certificatesData
                .ToDictionary(
                    x => x.Thumbprint,
                    x =>
                    {
                        var (certType, protocol) = thumbprintTypeMap[x.Thumbprint];
                        return x.MapToCertificateData(certType,
                            protocol,
                            fileStoreOptions.PortHttps,
                            certificateStorage.CertificateFromTrustStore);
                    });
        }

        private static HealthCheckState ToHealthCheckState(ServiceInstance x,
            UpdateHealthDto currentHealthDto,
            Dictionary<string, CertificateData> allCertificates)
        {
            // Status is always true here because the state is produced by the running instance
            // itself; memory is converted from bytes to megabytes.
            var healthCheckState = new HealthCheckState
            {
                CertificateList = allCertificates.Values.ToList(),
                Timestamp = currentHealthDto.Timestamp,
                MemoryUsageInMb = currentHealthDto.MemoryUsageInBytes.BytesToMegabytes(),
                Status = true,
                Address = x.InstanceFqdn,
                ComponentId = x.ComponentId,
                ComponentType = ComponentType.RestApi,
                Name = nameof(ComponentType.RestApi)
            };
            return healthCheckState;
        }
    }
}
