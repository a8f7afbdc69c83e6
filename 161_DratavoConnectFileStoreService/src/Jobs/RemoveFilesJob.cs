using Microsoft.Extensions.DependencyInjection;
using Quartz;
using Serilog;
using Dratavo.Connect.FileStoreService.Services;

namespace Dratavo.Connect.FileStoreService.Jobs;

/// <summary>
/// Deletes the files whose removal date has passed. A run that overlaps the previous one is
/// skipped.
/// </summary>
[DisallowConcurrentExecution]
public class RemoveFilesJob(IServiceScopeFactory scopeFactory) : IJob
{
    private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    public async Task Execute(IJobExecutionContext context)
    {
        try
        {
            using var scope = scopeFactory.CreateScope();
            int removedCount = await scope.ServiceProvider.GetRequiredService<IFileService>().RemoveFilesScheduledForRemovalAsync();
            Log.Information("Removed {RemovedCount} files scheduled for removal", removedCount);
        }
        catch (Exception e)
        {
            Log.Error(e, "Removal of files scheduled for removal failed");
        }
    }
}
