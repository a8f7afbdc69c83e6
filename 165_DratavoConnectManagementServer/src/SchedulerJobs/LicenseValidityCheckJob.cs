/*
 * Quartz job that re-syncs the enabled license and disables the rule engine when no license is
 * valid. Execute syncs the enabled license, reads it again and disables the rule engine if its
 * status is not Valid, then moves the next check date one day ahead. When no license is enabled,
 * it only disables the rule engine. Any other failure during the sync or the date update falls
 * back to checking the stored license for expiry, which logs its own errors. The database context
 * is created without a using block and is disposed in finally after that fallback.
 */
using System.Reflection;
using Quartz;
using Serilog;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Rules.Engine2;
using Dratavo.Connect.ManagementServer.Services.Database.Licensing;
using Dratavo.Connect.ManagementServer.Services.Licensing;
using Dratavo.Connect.ManagementServer.WebEntities;


namespace Dratavo.Connect.ManagementServer.SchedulerJobs
{
    public class LicenseValidityCheckJob : IJob
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

        public LicenseValidityCheckJob(ILicenseService licenseService, ILicenseDatabaseService licenseDatabaseService, IMsDbContextFactory dbContextFactory, RuleEngine ruleEngine)
        {
            LicenseService = licenseService;
            LicenseDatabaseService = licenseDatabaseService;
            DbContextFactory = dbContextFactory;
            RuleEngine = ruleEngine;
        }

        private ILicenseService LicenseService { get; }
        private ILicenseDatabaseService LicenseDatabaseService { get; }
        private IMsDbContextFactory DbContextFactory { get; }
        private RuleEngine RuleEngine { get; }

        public async Task Execute(IJobExecutionContext jobExecutionContext)
        {
            Log.Information("Executing license validity check");

            var dbContext = DbContextFactory.CreateNewApplicationDbContext();

            // The flag carries the outcome into finally so the fallback runs only after a failed
            // sync, not after a missing license.
            var exceptionOccured = false;

            try
            {
                await SyncEnabledLicense(dbContext);

                // Runs only after a completed sync, so a failed or missing sync leaves the next
                // check date unchanged.
                UpdateNextCheckDate(dbContext);
            }
            catch (EntityNotFoundException)
            {
                Log.Information("No enabled license to check for validity");
                // With no enabled license nothing was synced, so no fallback check is made and the
                // rule engine is disabled.
                disableServices();
            }
            catch (FailedServiceCallException e)
            {
                Log.Error(e, "Failed to update license, call to activation service failed");
                exceptionOccured = true;
            }
            catch (AggregateException e)
            {
                Log.Error(e, "Failed to update license, call to activation service failed");
                exceptionOccured = true;
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to update license, call to activation service failed");
                exceptionOccured = true;
            }
            finally
            {
                if (exceptionOccured)
                {
                    // The fallback runs before the context is disposed because it reads the
                    // license through the same context.
                    CheckValidityOfStoredLicense(dbContext);
                }
                
                dbContext.Dispose();
            }
        }

        /// <summary>
        /// Reads the enabled license and asks the license service to mark it expired if needed;
        /// every exception, including a missing license, is only logged here.
        /// </summary>
        private void CheckValidityOfStoredLicense(Database.ApplicationDbContext dbContext)
        {
            try
            {
                var storedLicenseView = LicenseService.GetEnabledLicense(dbContext);
                LicenseService.UpdateLicenseStatusIfExpiredAsync(dbContext, storedLicenseView.Id);

            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to check the validity of stored License");
            }
        }

        private async ValueTask SyncEnabledLicense(Database.ApplicationDbContext dbContext)
        {
            var enabledLicenseView = LicenseService.GetEnabledLicense(dbContext);

            await LicenseService.SyncLicenseByIdAsync(dbContext, enabledLicenseView.Id);

            // get again after sync, there may be a new enabled one
            var enabledLicense = LicenseService.GetEnabledLicense(dbContext);

            // Any status other than Valid disables the rule engine, which includes a license the
            // sync has just marked expired.
            if (enabledLicense.Status.Equals(DataStructures.SystemComponentEntities.LicenseStatus.Valid))
            {
                return;
            }
            
            disableServices();
        }

        private void disableServices()
        {
            RuleEngine.DisableRuleEngine();
        }

        private void UpdateNextCheckDate(Database.ApplicationDbContext dbContext)
        {
            Log.Debug("Updating license next check date");

            var updatedLicense = LicenseDatabaseService.GetEnabledLicenseInfo(dbContext);

            // The next check is set to exactly one day after this run's current UTC time, not to a
            // fixed time of day.
            updatedLicense.NextCheck = DateTimeOffset.UtcNow.AddDays(1);
            LicenseDatabaseService.UpdateLicense(dbContext, updatedLicense);
        }
    }
}
