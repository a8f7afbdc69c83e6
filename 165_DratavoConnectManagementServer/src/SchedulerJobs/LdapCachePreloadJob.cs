/*
 * Quartz job that resolves the directory groups of every Active Directory user known to the
 * application, at most ten users at a time. Execute reads the LDAP connection configurations,
 * takes the first active one, and stops early when there is none, when it is not Active Directory,
 * or when no users belong to it. It then opens one directory context, starts a task per user, and
 * blocks until all have finished. Any failure, including a failed user task, is caught and logged
 * as a failed preload.
 */
using Quartz;
using Serilog;
using Dratavo.Connect.Common.Directories;
using Dratavo.Connect.Directories;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.Ldap;
using System.Diagnostics;
using System.Reflection;
using Dratavo.Connect.ManagementServer.DataStructures.Settings.Directories;
using Dratavo.Connect.Common;

namespace Dratavo.Connect.ManagementServer.SchedulerJobs
{
    /// <summary>
    /// Quartz will not start a second run of this job while one is still running, so runs cannot
    /// overlap.
    /// </summary>
    [DisallowConcurrentExecution]
    public class LdapCachePreloadJob : IJob
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

        private readonly IMsDbContextFactory msDbContextFactory;
        private readonly IDirectoryService directoryService;
        private readonly ILdapConfigurationManager ldapConfigurationManager;
        private readonly ISecurityDatabaseService securityDatabaseService;

        private const int MaxConcurrentCallsToLdap = 10;
        /// <summary>
        /// The semaphore is static, so the limit of ten concurrent LDAP lookups holds across all
        /// instances of this job.
        /// </summary>
        private static readonly SemaphoreSlim Semaphore = new SemaphoreSlim(MaxConcurrentCallsToLdap);

        public LdapCachePreloadJob(IMsDbContextFactory msDbContextFactory, IDirectoryService directoryService,
            ILdapConfigurationManager ldapConfigurationManager, ISecurityDatabaseService securityDatabaseService)
        {
            this.msDbContextFactory = msDbContextFactory;
            this.directoryService = directoryService;
            this.ldapConfigurationManager = ldapConfigurationManager;
            this.securityDatabaseService = securityDatabaseService;

        }

        public async Task Execute(IJobExecutionContext jobExecutionContext)
        {
            IDirectoryServiceContext? context = null;

            try
            {
                using var dbContext = msDbContextFactory.CreateNewApplicationDbContext();
                List<LdapConnectionConfiguration> allConnections = await ldapConfigurationManager.GetAllAsync(dbContext);
                // Only the first active configuration is used, even if several are marked active.
                LdapConnectionConfiguration? activeConnection = allConnections.FirstOrDefault(x => x.IsActive);
                if (activeConnection == null)
                {
                    Log.Debug("No active LDAP connections. Skipping LdapCachePreloadJob run");
                    return;
                }
                if (!activeConnection.ProviderType.IsOfTypeOrTest(DirectoriesProviderType.ActiveDirectory))
                {
                    Log.Debug("Active LDAP connection is not Active Directory. Skipping LdapCachePreloadJob run");
                    return;
                }

                List<SecurityUser> ldapUsers = await securityDatabaseService.GetExternalUsersAsync(dbContext, true, IDPSource.Ldap, activeConnection.Id);
                if (ldapUsers.Count == 0)
                {
                    Log.Debug("No users associated with the Active LDAP. Skipping LdapCachePreloadJob run");
                    return;
                }

                Log.Debug("Preloading LDAP user groups. User count = {Count}", ldapUsers.Count);

                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();

                context = directoryService.CreateContext(activeConnection);

                // All user tasks share one directory context. Task.WaitAll blocks until every task
                // ends and throws an AggregateException if any task threw, which the catch below
                // logs.
                Task.WaitAll(ldapUsers.Select(x => Task.Run(() =>
                {
                    CacheGroupsForUser(context, x.ExternalId);
                })).ToArray());

                // The context is created only after every early return, so each run that reaches
                // this point opens one context and disposes it here.
                context.Dispose();

                Log.Debug("Preloading of LDAP user groups has completed. Total time taken = {StopwatchElapsed}", stopwatch.Elapsed);
            }
            catch (Exception e)
            {
                Log.Error(e, "Preloading of LDAP user groups failed");
            }
        }

        /// <summary>
        /// Looks up one user by external id and resolves that user's groups, holding one semaphore
        /// slot for the lookup.
        /// </summary>
        private void CacheGroupsForUser(IDirectoryServiceContext context, string? externalId)
        {
            // A missing external id returns before the semaphore is taken, so it never uses up a
            // slot.
            if (string.IsNullOrEmpty(externalId))
            {
                return;
            }

            Semaphore.Wait();

            try
            {
                var userByExternalId = context.GetUserBySid(externalId);
                if (userByExternalId == null)
                {
                    Log.Error("LDAP user not found in LDAP. External ID = {ExternalId}", externalId);
                    return;
                }

                // The returned groups are not used here; the call is made only for the lookup work
                // the context does when resolving them.
                context.GetPrincipalGroups(userByExternalId);
            }
            finally
            {
                // Released in finally so that the not-found return and any lookup exception still
                // free the slot.
                Semaphore.Release();
            }
        }
    }
}
