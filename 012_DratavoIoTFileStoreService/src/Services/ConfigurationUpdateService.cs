/*
 * Applies pending configuration updates for this service instance and tells other instances about
 * updates. InstallMyUpdatesAsync reads this instance's remaining update count. While the count
 * stays positive, it reapplies certificate settings from configuration, asks the instances service
 * to clear that count, and then reads the count again.
 */
using System.Threading.Tasks;
using Dratavo.IoT.FileStoreService.Helpers;
using Dratavo.IoT.FileStoreService.Services.Certificates;


namespace Dratavo.IoT.FileStoreService.Services
{
    public class ConfigurationUpdateService(
        IServiceInstancesService serviceInstancesService,
        ICertificateService certificateService) : IConfigurationUpdateService
    {
        private readonly IServiceInstancesService serviceInstancesService = serviceInstancesService;
        private readonly ICertificateService certificateService = certificateService;

        public async Task InstallMyUpdatesAsync()
        {
            var numberOfUpdates = await serviceInstancesService.GetMyRemainingConfigUpdatesAsync();

            int count = numberOfUpdates;
            if (count <= 0)
            {
                return;
            }

            // The loop is capped at ten runs, so a count that never drops still ends it. Example:
            // a count of 2 that is cleared after the first run reads back as 0, and the loop
            // stops.
            for (var numberOfRuns = 10; (count > 0) && (numberOfRuns > 0); numberOfRuns--)
            {
                await RunInstallMyUpdatesAsync();
                await serviceInstancesService.TryEmptyMyRemainingConfigUpdatesAsync(count);
                var countAfter = await serviceInstancesService.GetMyRemainingConfigUpdatesAsync();

                count = countAfter;
            }
        }

        private Task RunInstallMyUpdatesAsync() =>
           certificateService.ApplyCertificateSettingsFromConfigAsync(null);

        public async Task InformOthersAsync() =>
           await serviceInstancesService.InformOtherAboutConfigUpdateAsync();

    }
}
