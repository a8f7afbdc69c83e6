/*
 * Runs locally pending configuration updates by reapplying certificate settings from
 * configuration, and can notify other service instances that the configuration changed.
 * InstallMyUpdatesAsync reads this instance's remaining update count from
 * IServiceInstancesService. It applies settings, asks that service to clear the count, then reads
 * it again, looping while updates remain.
 */
using Dratavo.Connect.FileStoreService.Services.FileManagement;

namespace Dratavo.Connect.FileStoreService.Services;

public class ConfigurationUpdateService : IConfigurationUpdateService
{
    private readonly IServiceInstancesService serviceInstancesService;
    private readonly ICertificateService certificateService;

    public ConfigurationUpdateService(IServiceInstancesService serviceInstancesService,
                                      ICertificateService certificateService)
    {
        this.serviceInstancesService = serviceInstancesService;
        this.certificateService = certificateService;
    }
    
    public async Task InstallMyUpdatesAsync()
    {
        int remainingMyUpdates = await serviceInstancesService.GetMyRemainingConfigUpdatesAsync();
        int updatesCount = remainingMyUpdates;
        if (updatesCount <= 0)
        {
            return;
        }

        // The loop runs at most 10 times, so updates that keep arriving cannot keep it going
        // forever. For example, with a count of 2, one run applies settings, passes 2 to
        // TryEmptyMyRemainingConfigUpdatesAsync and re-reads the count. If that returns 0 the loop
        // ends; if it still returns a positive number, another run follows.
        for (int numberOfRuns = 10; updatesCount > 0 && numberOfRuns > 0; numberOfRuns--)
        {
            await RunInstallMyUpdatesAsync();
            // The count passed here is the one read before this run, not one read after the
            // settings were applied.
            await serviceInstancesService.TryEmptyMyRemainingConfigUpdatesAsync(updatesCount);
            remainingMyUpdates = await serviceInstancesService.GetMyRemainingConfigUpdatesAsync();
            updatesCount = remainingMyUpdates;
        }
    }

    private async Task RunInstallMyUpdatesAsync()
    {
        await certificateService.ApplyCertificateSettingsFromConfigAsync();
    }

    /// <summary>
    /// This only forwards the notice to other instances and applies nothing locally.
    /// </summary>
    public async Task InformOthersAsync()
    {
        await serviceInstancesService.InformOtherAboutConfigUpdateAsync();
    }
}
