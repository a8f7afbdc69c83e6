/*
 * Runs a periodic background job: StartAsync starts a timer, and each tick reloads the
 * database-backed configuration root and then, in a fresh DI scope, asks
 * IConfigurationUpdateService to install pending updates. StopAsync halts further ticks and
 * Dispose releases the timer. An exception in a tick is logged and later ticks still run.
 */
using Serilog;
using Dratavo.Connect.FileStoreService.Helpers;
using System.Reflection;

namespace Dratavo.Connect.FileStoreService.Services.Hosted
{
    public class RecurringJob : IHostedService, IDisposable
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        private int executionCount;
        private Timer timer;
        public readonly IServiceProvider services;
        public readonly IConfigurationRoot databaseConfigurationRoot;

        public RecurringJob(IServiceProvider services, IConfigurationRoot databaseConfigurationRoot)
        {
            this.services = services;
            this.databaseConfigurationRoot = databaseConfigurationRoot;
        }

        public Task StartAsync(CancellationToken stoppingToken)
        {
            Log.Debug("Timed Hosted Service running.");

            var timeEvent = FileStoreConstants.RecurringJobInterval;
            // The interval is both due time and period, so nothing runs at startup and the first
            // tick comes one interval later.
            timer = new Timer(DoWorkAsync, null, timeEvent, timeEvent);

            return Task.CompletedTask;
        }

        private async void DoWorkAsync(object state)
        {
            // Timer callbacks run on thread-pool threads and can run at the same time, so the
            // counter is incremented atomically.
            var count = Interlocked.Increment(ref executionCount);

            Log.Debug("Timed Hosted Service is working. Count: {Count}", count);

            try
            {
                // Reloading first means the update service below runs after the configuration has
                // been re-read.
                databaseConfigurationRoot.Reload();

                // Each tick gets its own scope, so scoped services come from it rather than the
                // root provider and are disposed when the method exits.
                using var scope = services.CreateScope();
                var myUpdatesService = scope.ServiceProvider.GetRequiredService<IConfigurationUpdateService>();
                await myUpdatesService.InstallMyUpdatesAsync();
            }
            catch (Exception e)
            {
                Log.Error(e, "FS recurring job failed");
            }
        }

        public Task StopAsync(CancellationToken stoppingToken)
        {
            Log.Debug("Timed Hosted Service is stopping.");

            // Ticks stop but the timer stays alive until Dispose; a callback already running is
            // not interrupted.
            timer?.Change(Timeout.Infinite, 0);

            return Task.CompletedTask;
        }

        public void Dispose()
        {
            timer?.Dispose();
        }
    }
}
