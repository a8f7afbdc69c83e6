/*
 * Part of the installer class that changes the management service cluster's SQL connection
 * settings, stops and uninstalls Windows services and their processes, deletes program and
 * program-data folders, and extracts embedded program files. These members share the installer's
 * state: `configurations`, `previouslyInstalledComponents`, the rollback flag and
 * `installerStatus`. Progress text for callers goes through `StatusUpdate`, which adds a rollback
 * tag while a rollback is running. Extraction backs up an existing folder and registers it for
 * rollback before anything is deleted or overwritten, then prunes the folders of services that are
 * not kept. Most deletion helpers log failures and carry on, while the service-stop and SQL-change
 * paths throw.
 */
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Dbus;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.Common.HostAccess;
using Dratavo.Connect.Common.Installer;
using Dratavo.Connect.Common.LocalSettings;
using Dratavo.Connect.Installer.Common.Configuration;
using Dratavo.Connect.Installer.Common.Services;
using Dratavo.Connect.Installer.Common.Services.Clusterization;
using Dratavo.Connect.LoggingService;
using Dratavo.Connect.ManagementServer.DataStructures;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.Cluster;
using Dratavo.Connect.ProtocolDefinitions.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.XPath;
using Polly;
using Polly.Retry;
using JsonConvert = Newtonsoft.Json.JsonConvert;

namespace Dratavo.Connect.Installer.Common
{
    public partial class Installer
    {
        /// <summary>
        /// Runs the remote SQL connection change as a fixed sequence: validate, apply, reboot the
        /// active management service if needed, then poll until it reports the new settings.
        /// `statusCode` advances as each stage passes, so a failure records how far the change got
        /// before the exception is rethrown.
        /// </summary>
        private async Task PerformSqlConnectionInfoChangingRemoteAsync()
        {
            // Step names are stored in `logStepId` as the method advances, so the catch block can
            // log which stage threw.
            const string logStartStepTemplate = "PerformSqlConnectionInfoChangingRemoteAsync step started:";
            const string logStepIdInitialization = "initialization";
            const string logStepIdValidation = "validation";
            const string logStepIdUpdateMss = "update MS(es)";
            const string logStepIdReloadMS = "reload active MS";
            const string logStepIdReinitialize = "check data is updated on just reloaded active MS";

            var logStepId = logStepIdInitialization;

            Log.Debug("{LogStartStepTemplate} '{LogStepId}'", logStartStepTemplate, logStepId);

            // Stays at the standby-failure code until the apply call succeeds. Any exception
            // before that point is recorded with this value.
            var statusCode = EnumInstallationStatus.SqlConfigStandbyUpdateFailed;

            try
            {
                // Only the root certificate is used. It is passed with the failover source
                // credentials so the clusterization service can reach the active instance.
                var (rootCert, _) = InstallerExtras.GetConnectRootFromInstalledMsAndDb(configurations, installerEncryptor);
                var clusterSrcDto = new ActiveInstanceCredentialsDto
                {
                    BaseUrl = configurations.FailoverConfigSourceBaseUrl,
                    UserName = configurations.FailoverConfigSourceUserName,
                    UserPassword = configurations.FailoverConfigSourceUserPassword,
                    ClientId = configurations.FailoverConfigSourceClientId,
                    ClientSecret = configurations.FailoverConfigSourceClientSecret,
                    RootCertificate = rootCert
                };

                // The clusterization service is built from the management service's service config
                // and these credentials. Every change and reboot call below goes through it.
                var clusterService =
                    await InitClusterizationService(configurations.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS],
                            clusterSrcDto)
                        .ConfigureAwait(false);

                var updateInfo = new SqlServerConnectionUpdateInfo
                {
                    UseIntegratedSecurity = configurations.SQLIntegratedSecurity,

                    ServerName = configurations.SQLServerHost,
                    UserName = configurations.SQLUsername,
                    UserPassword = configurations.SQLPassword
                };
                // Validate
                logStepId = logStepIdValidation;
                Log.Debug("{LogStartStepTemplate} '{LogStepId}'", logStartStepTemplate, logStepId);

                StatusUpdate($"Validate new SQL connection settings...", NotificationTypeId.Information);

                // First pass is a dry run against both local and remote instances. Nothing is
                // changed yet, and validation is always requested here, whatever the
                // accept-without-validation setting is.
                updateInfo.AcceptWithoutValidation = false;
                updateInfo.ValidateOnly = true;
                updateInfo.ApplyToLocalInstance = true;
                updateInfo.ApplyToRemoteInstances = true;

                var validationResult = await clusterService.TryChangeSqlServerConnectionInformationAsync(updateInfo)
                        .ConfigureAwait(false);

                // A failed validation stops the change unless
                // `SQLChangeConnInfoAcceptWithoutValidation` is set. In that case the method goes
                // on to the apply step anyway.
                if (!validationResult.IsSuccess && !configurations.SQLChangeConnInfoAcceptWithoutValidation)
                {
                    throw new Exception("Validation of a new SQl server connection settings failed: " + JsonConvert.SerializeObject(validationResult));
                }

                // If the server says no update is needed, the method returns here. The final
                // `installerStatus.UpdateProperties` call at the end is not reached on this path.
                if (validationResult.Result.UpdateNotRequired)
                {
                    StatusUpdate($"Update of SQL connection settings is not required", NotificationTypeId.Information);
                    return;
                }

                // Update MS
                logStepId = logStepIdUpdateMss;
                Log.Debug("{LogStartStepTemplate} '{LogStepId}'", logStartStepTemplate, logStepId);

                StatusUpdate($"Change SQL connection settings for Management Service(s)...", NotificationTypeId.Information);
                // Second pass applies the change for real to local and remote instances. Skipping
                // validation on the server side follows the same configuration flag as above.
                updateInfo.AcceptWithoutValidation = configurations.SQLChangeConnInfoAcceptWithoutValidation;
                updateInfo.ValidateOnly = false;
                updateInfo.ApplyToLocalInstance = true;
                updateInfo.ApplyToRemoteInstances = true;

                var applyResult = await clusterService.TryChangeSqlServerConnectionInformationAsync(updateInfo).ConfigureAwait(false);

                if (!applyResult.IsSuccess)
                {
                    throw new Exception("Modification fo a SQl server connection settings: " + JsonConvert.SerializeObject(applyResult));
                }

                // From here on the settings may already be written, so a later failure is reported
                // as "unknown" rather than as an untouched standby.
                statusCode = EnumInstallationStatus.SqlConfigUpdateUnknown;

                // Reloading active MS
                logStepId = logStepIdReloadMS;
                Log.Debug("{LogStartStepTemplate} '{LogStepId}'", logStartStepTemplate, logStepId);

                // A reboot is requested only when the apply result says the active management
                // service needs one.
                if (!applyResult.Result.ActiveMsRebootNotRequired)
                {
                    StatusUpdate($"Rebooting active Management Service...", NotificationTypeId.Information);

                    //try to reboot the active MS and wait for the self-shutdown
                    try
                    {
                        // The active service may shut itself down while handling this call, so any
                        // exception is logged and ignored. The polling below decides whether the
                        // change took effect.
                        await clusterService.RebootBossApiAsync(5, true).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        Log.Debug("Exception during MS boss reboot (can be ignored): {ExMessage}", ex.Message);
                    }

                    //the active MS should be rebooted, wait
                    updateInfo.AcceptWithoutValidation = false;
                    // After a reboot, `updateInfo` becomes a validate-only probe of the local
                    // instance. When no reboot was needed, `updateInfo` keeps the apply settings
                    // from the previous step, so the polling loop resends those.
                    updateInfo.ValidateOnly = true;
                    updateInfo.ApplyToLocalInstance = true;
                    updateInfo.ApplyToRemoteInstances = false;
                }

                statusCode = EnumInstallationStatus.SqlConfigUpdateUnknown;

                // Polling runs only when validation is required. With accept-without-validation
                // set, the method skips straight to Success after the apply.
                if (!configurations.SQLChangeConnInfoAcceptWithoutValidation)
                {
                    logStepId = logStepIdReinitialize;
                    Log.Debug("{LogStartStepTemplate} '{LogStepId}'", logStartStepTemplate, logStepId);

                    // Example: with `SQLChangeConnInfoTimeoutSec` = 120, the deadline is 120
                    // seconds from now. The first 5 seconds of that are spent in the delay below.
                    var timeoutTime =
                        DateTime.UtcNow.AddSeconds(configurations.SQLChangeConnInfoTimeoutSec);

                    // A fixed 5-second pause gives a rebooting service time to go down before the
                    // first probe.
                    await Task.Delay(5000).ConfigureAwait(false);

                    var success = false;

                    // The loop keeps probing until the deadline passes. It leaves early only
                    // through the success `break`.
                    while ((timeoutTime - DateTime.UtcNow).TotalSeconds > 0)
                    {
                        var reinitilizeInfoResult =
                            await clusterService.TryChangeSqlServerConnectionInformationAsync(updateInfo)
                                .ConfigureAwait(false);

                        if (reinitilizeInfoResult.IsSuccess)
                        {
                            // Success means the call succeeded and the returned result reports
                            // that the active service no longer needs a reboot. That is read as
                            // the service running with the new settings.
                            if (reinitilizeInfoResult.Result != null &&
                                reinitilizeInfoResult.Result.ActiveMsRebootNotRequired)
                            {
                                success = true;

                                break;
                            }
                        }

                        // A 401 usually follows the reboot, which invalidates the earlier login.
                        // Re-initializing the service logs in again so the next probe can be
                        // authorized.
                        if (reinitilizeInfoResult.ErrorCode == (int)HttpStatusCode.Unauthorized)
                        {
                            Log.Debug("Re-log in to Management Service");
                            await clusterService.ReInitializeAsync();
                        }

                        // Remaining seconds are clamped at 0 so the status text never shows a
                        // negative countdown. They are then truncated to an int.
                        var secondsRemains = (int)((timeoutTime - DateTime.UtcNow).TotalSeconds > 0
                            ? (timeoutTime - DateTime.UtcNow).TotalSeconds
                            : 0);

                        StatusUpdate(
                            $"Wait the active Management Service after reboot, timeout seconds remain: {secondsRemains}",
                            NotificationTypeId.Information);

                        // The wait between probes is `SqlChangeConnInfoWaitPeriodMs`, so the
                        // number of probes depends on it and on the timeout.
                        await Task.Delay(SqlChangeConnInfoWaitPeriodMs).ConfigureAwait(false);
                    }

                    // On timeout, the status becomes NotUpdated before throwing, and the catch
                    // block records that code.
                    if (!success)
                    {
                        statusCode = EnumInstallationStatus.SqlConfigUpdateNotUpdated;
                        throw new Exception("Active management Service not has not changed sql connection information during specified time");
                    }

                    // Runs only after a confirmed update. It uses the first element of the
                    // connection-string tuple built from the configuration for the management
                    // server database.
                    await SQLHelper.CleanMaintenanceTimesAsync(InstallerExtras.GetConnectionStringFromConfig(configurations, "DratavoConnectManagementServer").Item1).ConfigureAwait(false);
                }

                statusCode = EnumInstallationStatus.Success;
            }
            catch (Exception ex)
            {
                // Records whatever `statusCode` the method had reached, then rethrows so the
                // caller still sees the failure.
                Log.Error(ex, "PerformSqlConnectionInfoChangingRemoteAsync failed at step '{LogStepId}'", logStepId);
                installerStatus.UpdateProperties(statusCode);

                throw;
            }

            installerStatus.UpdateProperties(statusCode);
        }

        /// <summary>
        /// Prefixes information messages with "[Rollback] " while a rollback is active. Warnings
        /// and errors pass through unchanged. Subscribers are optional; with none, the message is
        /// only logged.
        /// </summary>
        private void StatusUpdate(string status, NotificationTypeId statusType = NotificationTypeId.Information)
        {
            if (isRollbackActivated && statusType == NotificationTypeId.Information)
            {
                status = "[Rollback] " + status;
            }

            Log.Debug("Status Update: {Status}", status);
            OnInstallProgressUpdate?.Invoke(status, statusType);
        }

        /// <summary>
        /// Tries to stop every listed service through the watchdog service, even after one fails.
        /// It throws one exception naming all failures only at the end.
        /// </summary>
        private void StopServices(IEnumerable<ServiceDescription> servicesToStop)
        {
            // The set starts with every requested name, and each successful stop removes one.
            // Duplicate names collapse into a single entry, so a name is cleared once any of its
            // stops succeeds.
            var servicesNotStopped = new HashSet<string>(servicesToStop.Select(x => x.ServiceName));
            Log.Debug("Found {Count} services: {Join}", servicesNotStopped.Count(), string.Join(", ", servicesNotStopped));

            foreach (var s in servicesToStop)
            {
                StatusUpdate($"   Stopping {s.DisplayName}...", NotificationTypeId.Information);

                var result = watchdogService.StopService(s.ServiceName);
                if (result.Success)
                {
                    servicesNotStopped.Remove(s.ServiceName);
                }
                else
                {
                    Log.Warning("Failed to stop service {ServiceName}: {Message}", s.ServiceName, result.FailMessage);
                }
            }

            // Any name left over means that service could not be stopped. The exception lists them
            // comma-separated.
            if (servicesNotStopped.Any())
            {
                throw new Exception("The following services cannot be stopped: " + string.Join(", ", servicesNotStopped));
            }
        }

        /// <summary>
        /// Stops the services from `GetConnectServices`, minus any whose `ServiceName` is in
        /// `exclude`. A null or empty `exclude` stops all of them.
        /// </summary>
        private void StopAllServices(string[] exclude = null)
        {
            Log.Debug("Stopping Services with prefix {ConfigurationsServiceNamePrefix}...", "SOTICONNECT");

            var services = GetConnectServices();

            if (exclude != null && exclude.Length > 0)
            {
                // `ExceptBy` compares by `ServiceName` with exact string equality, and it also
                // drops duplicate names from the sequence.
                services = services.ExceptBy(exclude, x => x.ServiceName);
            }

            StopServices(services);
        }

        /// <summary>
        /// Deletes each service registration through the given `IServiceInstaller`, reporting
        /// through the supplied callback because the method is static. When asked, it waits for the
        /// services' processes to exit and throws `TimeoutException` if any are still running after
        /// the back-off.
        /// </summary>
        public static void UninstallServices_ExternalInstallUtil(IServiceInstaller serviceInstaller, List<ServiceDescription> serviceDescriptions, InstallStatusUpdate statusUpdate, bool waitForProcessExit = false)
        {
            Log.Debug("Uninstalling Services ({Join})...", string.Join(", ", serviceDescriptions.Select(x => x.ServiceName)));

            List<Process> processes = null;

            if (waitForProcessExit)
            {
                // The processes are captured before the services are deleted, so the same process
                // objects can be checked for exit afterwards.
                processes = serviceDescriptions.SelectMany(sd =>
                {
                    // Quotes are stripped from the service's `PathName` and the file name is taken
                    // without its extension. Example: "\"C:\\X\\Svc.exe\"" gives "Svc", which is
                    // then looked up with `GetProcessesByName`.
                    var exeName = Path.GetFileNameWithoutExtension(sd.PathName.Replace("\"", string.Empty));
                    return Process.GetProcessesByName(exeName);
                }).ToList();
            }

            foreach (var s in serviceDescriptions)
            {
                statusUpdate($"Uninstalling {s.DisplayName}...", NotificationTypeId.Information);

                var (success, output) = serviceInstaller.Delete(s.ServiceName);

                Log.Debug("   Success: {ResultSuccess} - {ResultOutput}", success, output);
            }

            // Without waiting, the method only pauses a fixed 2 seconds after the deletes.
            if (!waitForProcessExit)
            {
                // Legacy
                Thread.Sleep(2000);
                return;
            }

            // The policy retries while the check returns true, meaning some process is still
            // running. It allows 4 retries with waits of 1, 2, 4 and 8 seconds, so about 15
            // seconds of waiting across five checks.
            var retryPolicy = Policy
                .HandleResult<bool>(running => running)
                .WaitAndRetry(
                    retryCount: 4,
                    sleepDurationProvider: attempt => TimeSpan.FromSeconds(Math.Pow(2, attempt - 1)), // 1s, 2s, 4s, 8s
                    onRetry: (_, delay, _, _) =>
                    {
                        Log.Debug("Waiting {WaitMs}ms for service process(es) to exit...", (int)delay.TotalMilliseconds);
                    });

            // Returns the result of the last check. True means at least one captured process had
            // not exited when the retries ran out.
            bool processesStillRunning = retryPolicy.Execute(() => processes!.Any(p => !p.HasExited));

            if (processesStillRunning)
            {
                var stillRunning = string.Join(", ", processes!.Where(p => !p.HasExited).Select(p => p.ProcessName));
                throw new System.TimeoutException("Process(es) did not exit within 1 minute after uninstall: " + stillRunning);
            }

            Log.Debug("All service processes have exited.");
        }

        /// <summary>
        /// Tries to shut down processes: first nicely, then kills the process if it hasn't shut down nicely.
        /// Kill stats are only logged.
        /// If stopping a service name is the first part of the process name, the service processes are stopped first.
        /// For chasm watchdog uses full prefix.watchdog name to be runned and stopped
        /// </summary>
        /// <param name="serviceDescriptions">
        /// list of services, leave null to use full Dratavo Connect services list
        /// </param>
        /// <param name="exclude">list of services not to kill</param>
        /// <returns>true if all processes were killed or exited, false otherwise</returns>
        private bool ForceKillMisbehavingServices(List<ServiceDescription> serviceDescriptions = null, string[] exclude = null)
        {
            // With no list given, services are looked up by the name prefix passed to
            // `GetServiceInfo`.
            serviceDescriptions = serviceDescriptions ?? serviceInstaller.GetServiceInfo("SOTICONNECT");

            var activeServices = serviceDescriptions;
            if (exclude != null && exclude.Length > 0)
                activeServices = activeServices.ExceptBy(exclude, x => x.ServiceName).ToList();

            // Having fixed paths for executable is imaginable for particular use case for now
            List<Process> processes = new();
            foreach (var service in activeServices)
            {
                var serviceProcesses = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(service.PathName.Replace("\"", string.Empty)));
                // A service's process is tracked only when exactly one process matches its
                // executable name. No match or several matches are skipped.
                if (serviceProcesses.Length == 1)
                {
                    processes.Add(serviceProcesses[0]);
                }
            }

            // The watchdog and admin utility executables use the older name prefix when the
            // installed version is earlier than 2026.1.0.
            var watchdogPrefix = VersionHelper.GetExistingVersion() < VersionOrder.V2026_1_0
                ? "Dratavo.IoT."
                : "Dratavo.Connect.";

            Process[] watchdogProcesses = Process.GetProcessesByName(watchdogPrefix + "Watchdog");
            Process[] simWatchdogProcesses = Process.GetProcessesByName(watchdogPrefix + "AdminUtility");

            // All watchdog and admin utility processes are added, with no exclude check and no
            // one-process limit.
            foreach (var item in watchdogProcesses.Concat(simWatchdogProcesses))
            {
                processes.Add(item);
            }

            var hasSomeProcessNotExited = false;
            var retries = 3;
            var timeouttms1 = 5000;
            // Up to four passes, tryCount 0 to 3, with a 1-second pause between passes. Each pass
            // kills every tracked process that has not exited and waits up to 5 seconds for each.
            for (int tryCount = 0; tryCount <= retries; tryCount++)
            {
                hasSomeProcessNotExited = false;
                foreach (var p in processes)
                {
                    if (!p.HasExited)
                    {
                        try
                        {
                            Log.Warning("Process {ProcessName} has not shut down, killing it...", p.ProcessName);

                            var sw1 = Stopwatch.StartNew();

                            // Only processes still running are killed. A kill or wait that throws
                            // marks the pass as failed instead of stopping the loop.
                            p.Kill();
                            var exited = p.WaitForExit(timeouttms1);

                            sw1.Stop();

                            if (exited)
                                Log.Information("Process {ProcessName} exited in {Millis} ms", p.ProcessName,
                                    sw1.ElapsedMilliseconds);
                            else
                            {
                                Log.Warning("Process {ProcessName} did not exit in {Millis} ms", p.ProcessName,
                                    sw1.ElapsedMilliseconds);
                                hasSomeProcessNotExited = true;
                            }
                        }
                        catch (Exception)
                        {
                            Log.Error("Process {ProcessName} failed to be killed", p.ProcessName);
                            hasSomeProcessNotExited = true;
                        }
                    }
                }
                // Stops as soon as a pass leaves nothing running, or after the last allowed pass.
                if (!hasSomeProcessNotExited || tryCount >= retries)
                    break;
                Thread.Sleep(1000);
                Log.Warning("Some processes did not shut down, starting retry # {RetryNum}", tryCount + 1);
            }

            // The flag reflects only the final pass, so earlier failures that later cleared do not
            // count.
            if (hasSomeProcessNotExited)
            {
                Log.Error("Could not shut down all processes. ");
                return false;
            }

            Log.Information("all processes stopped.");
            return true;
        }

        /// <summary>
        /// Deletes a folder recursively with up to three attempts, then logs an error without
        /// throwing. Callers therefore carry on even when the folder remains.
        /// </summary>
        private void DeleteDirectory(string dir)
        {
            StatusUpdate($"Removing {dir}...", NotificationTypeId.Information);

            // A missing folder counts as deleted and ends the loop. An `IOException` is retried
            // immediately, while other exceptions wait 1 second before the next attempt.
            for (var i = 0; i < 3; i++)
            {
                try
                {
                    Directory.Delete(dir, true);
                    Log.Debug("Directory deleted");
                    return;
                }
                catch (DirectoryNotFoundException)
                {
                    // treat not found directory as deleted
                    Log.Warning("Cannot delete {Dir}, it was not found.", dir);
                    return;
                }
                catch (IOException ioe)
                {
                    Log.Warning(ioe, "Cannot delete {Dir}, possible file or folder open in another program", dir);
                }
                catch (Exception e)
                {
                    Log.Warning(e, "Cannot delete {Dir}, will retry", dir);
                    Thread.Sleep(1000);
                }
            }

            // Reached only after all three attempts failed.
            Log.Error("Cannot delete {Dir}", dir);
        }

        /// <summary>
        /// Empties `baseDirPath` while keeping every path in `exceptDirPaths`, and the base folder
        /// itself is left in place. Kept paths must match the exact strings returned by
        /// `Directory.GetDirectories` to be recognized.
        /// </summary>
        private void DeleteDirectoryContentExcept(string baseDirPath, HashSet<string> exceptDirPaths)
        {
            StatusUpdate($"Removing {baseDirPath}...", NotificationTypeId.Information);

            Log.Debug("skipping {Join} from deletion", string.Join(", ", exceptDirPaths));

            string[] innerDirPaths;
            try
            {
                // If the listing fails, the error is logged and the subfolder pass is skipped.
                // Files are still handled below.
                innerDirPaths = Directory.GetDirectories(baseDirPath);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to find sub directories for {BaseDirPath}", baseDirPath);
                innerDirPaths = Array.Empty<string>();
            }

            foreach (var dir in innerDirPaths)
            {
                if (!exceptDirPaths.Contains(dir))
                {
                    // A subfolder that is not kept itself but is a substring of some kept path is
                    // treated as that path's ancestor and emptied recursively instead of deleted.
                    // Example: keeping "base\\A\\Keep" makes "base\\A" recurse, so "base\\A\\Keep"
                    // survives.
                    bool needToClearDirectory = exceptDirPaths.Any(x => x.Contains(dir));
                    if (needToClearDirectory)
                    {
                        DeleteDirectoryContentExcept(dir, exceptDirPaths);
                        continue;
                    }
                    DeleteDirectory(dir);
                }
            }

            string[] innerFilePaths;
            try
            {
                innerFilePaths = Directory.GetFiles(baseDirPath);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to get list of files inside {BaseDirPath}", baseDirPath);
                innerFilePaths = Array.Empty<string>();
            }

            // Files directly in the base folder are all deleted, since the keep list is checked
            // only for folders. Each failure is logged and skipped.
            foreach (var innerFilePath in innerFilePaths)
            {
                try
                {
                    File.Delete(innerFilePath);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to delete file: {BaseDirPath}", baseDirPath);
                }
            }
        }

        /// <summary>
        /// Empties the program data root of this program, keeping the file store folder when it
        /// should survive and the logs folder unless logs are to be deleted on uninstall.
        /// </summary>
        private void CleanupProgramDataDirectory(bool removeFsStoredFiles, string fsStoredFilesLocation)
        {
            var dirsToKeep = new HashSet<string>();

            var fsFilesPathForKeeping = CleanupFsStoredFilesIfRequired(removeFsStoredFiles, fsStoredFilesLocation);
            foreach (var fsStoredFilesPathForKeeping in fsFilesPathForKeeping)
            {
                dirsToKeep.Add(fsStoredFilesPathForKeeping);
            }

            // The logs folder is kept by building its full path from the program data root and the
            // logging-service logs name, so it matches the listing exactly.
            if (!configurations.DeleteLogsOnUninstall)
            {
                dirsToKeep.Add(Path.Combine(Paths.GetPathConnect(), ConnectLoggingServiceLogsTableName));
            }

            DeleteDirectoryContentExcept(Paths.GetPathConnect(), dirsToKeep);
        }

        /// <summary>
        /// Returns the file store folder to keep, or an empty array. It acts only during an
        /// uninstall whose file store service entry has `Install` set. Keeping the files returns
        /// the folder, and removing them empties it and returns nothing.
        /// </summary>
        private string[] CleanupFsStoredFilesIfRequired(bool removeFsStoredFiles, string fsStoredFilesLocation)
        {
            // In any other install mode, or when the file store service is not flagged, nothing is
            // kept or removed here.
            if (configurations.SetupMethod != InstallMode.Uninstall || !configurations.ServiceConfigs[ServiceNamesEnum.SOTICONNECTFSS].Install)
                return Array.Empty<string>();

            try
            {
                // An empty location is thrown, then caught and logged below. The method then
                // returns an empty array, so no file store folder is kept.
                if (string.IsNullOrEmpty(fsStoredFilesLocation))
                {
                    throw new Exception("Failed to fetch RootFolderName config from Files Store Service database");
                }

                if (!removeFsStoredFiles)
                {
                    return new[] { fsStoredFilesLocation };
                }

                // Only the folder's contents are deleted, with nothing excepted. The folder itself
                // stays.
                if (Directory.Exists(fsStoredFilesLocation))
                {
                    DeleteDirectoryContentExcept(fsStoredFilesLocation, new HashSet<string>());
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to clean up Files Store Service files location");
            }

            return Array.Empty<string>();
        }

        /// <summary>
        /// Removes the whole log folder when it exists. It does nothing when the folder is absent.
        /// </summary>
        private void CleanupLogsDirectory()
        {
            var logsDir = Paths.GetPathLog();

            if (Directory.Exists(logsDir))
            {
                DeleteDirectory(logsDir);
            }
        }

        /// <summary>
        /// Remove existing program file
        /// Extract new files into destination folder and delete files not needed (difference for services to keep)
        /// </summary>
        /// <param name="destinationDirectory">extraction directory</param>
        /// <param name="servicesToKeep">enumerable of mandatory backend services</param>
        /// <param name="rollback">null, if rollback is not needed</param>
        private void ExtractProgramFiles(string destinationDirectory, IEnumerable<ServiceNamesEnum> servicesToKeep,
            RollbackConfig rollback, bool makePreCleanup, IEnumerable<ServiceNamesEnum> servicesToKeepOnPreCleanup, string backupSuffix = "_BACKUP")
        {
            StatusUpdate("Check folder before files extraction: " + destinationDirectory + "...", NotificationTypeId.Information);
            Log.Debug("PreCleanup enabled state = {MakePreCleanup}, services to keep during precleanup: {Join}",
                makePreCleanup, string.Join(", ", servicesToKeepOnPreCleanup?.Select(x => x.ToString()) ?? new string[0]));

            Log.Debug("Service to keep after unpacking: {Join}", string.Join(" ,", servicesToKeep.Select(x => x.ToString())));

            string backupDirectoryPath = null;

            try
            {
                // If file already exists: backup old folder and files
                if (Directory.Exists(destinationDirectory))
                {
                    // The existing folder is backed up before any pre-cleanup deletes files. The
                    // backup path is registered so a rollback can restore it over the destination.
                    backupDirectoryPath = FileSystem.BackupDirectory(destinationDirectory, backupSuffix);

                    if (rollback != null)
                    {
                        rollback.DirectoriesToRestore.Add((BackupFilesType.ProgramFiles, destinationDirectory, backupDirectoryPath));
                    }

                    // Pre-cleanup prunes the old install using its own keep list before new files
                    // are extracted.
                    if (makePreCleanup)
                    {
                        DeleteRedundantProgramFiles(servicesToKeepOnPreCleanup, destinationDirectory);
                    }
                }
                else
                {
                    // A fresh destination gets no backup entry, but the rollback step below is
                    // still added when rollback is enabled.
                    Directory.CreateDirectory(destinationDirectory);
                }
            }
            catch (Exception e)
            {
                // Backup or creation failures are logged and rethrown, so extraction never starts
                // on an unprepared folder.
                Log.Error("Cannot create directory or backup {DestinationDirectory}: {EMessage}", destinationDirectory, e.Message);
                throw;
            }

            if (rollback != null)
            {
                rollback.AddStep(RollbackSteps.RestoreProgramFiles);
            }

            // Extract zip into Program Directory
            StatusUpdate("Extracting Files into " + destinationDirectory + "...", NotificationTypeId.Information);

            // Every embedded resource is extracted into the destination. Folders of services that
            // are not kept are then removed by the pruning call that follows.
            InstallerHelper.ExtractFilesTo(destinationDirectory, this.configurations.EmbeddedResources, Log);

            DeleteRedundantProgramFiles(servicesToKeep, destinationDirectory);
        }

        /// <summary>
        /// The legacy app copies the embedded PA contents to the destination directory AFTER registration.
        /// This function does the same thing, except it does not "register" PA to setttings, and therefore does not require the actual path (or repositoryPath) to be specified.
        /// PA's update-time file cleanup is deferred to the post-install cleanup step (DeleteRedundantProgramFiles), after the service has unregistered PA,
        /// so the cleanup honors the service's persisted Keep list naturally.
        /// After the function completes, the files for the PA will be copied into the repository path,
        /// but they will not be thoroughly checked for errors.
        /// The database will not have the data necesary to identify which repository directory is to be targeted.
        /// So, the installation must be completed to accomplish the goal of a PA installation (require the database updates and module registration business).
        /// This is purely code duplication.
        ///
        /// </summary>
        /// <param name="destinationDirectory">extraction directory</param>
        /// <param name="rollback">null, if rollback is not needed</param>
        /// <param name="backupSuffix">the backup suffix</param>
        private void ExtractPaProgramFiles(string destinationDirectory, string paRelativePath,
            RollbackConfig rollback, string backupSuffix = "_BACKUP")
        {
            // The canonical path is where the new files will land. The resolved path may point to
            // an older legacy-named folder instead.
            var canonicalPath = Path.Combine(destinationDirectory, paRelativePath);
            var actualInstalledPaPath = ResolveActualInstalledPaPath(destinationDirectory, canonicalPath, paRelativePath);
            string backupDirectoryPath = null;

            try
            {
                if (Directory.Exists(actualInstalledPaPath))
                {
                    // The existing add-on folder is backed up and registered for rollback before
                    // it is removed entirely.
                    backupDirectoryPath = FileSystem.BackupDirectory(actualInstalledPaPath, backupSuffix);

                    if (rollback != null)
                    {
                        rollback.DirectoriesToRestore.Add((BackupFilesType.ProgramFiles, actualInstalledPaPath, backupDirectoryPath));
                    }

                    // Deletes the whole add-on folder, subfolders first and then the folder
                    // itself, before fresh extraction.
                    DeleteProgramFiles(actualInstalledPaPath);
                }
                else
                {
                    // A missing folder is only logged. Extraction below still runs, and the
                    // rollback step is still added when rollback is enabled.
                    Log.Warning("PA directory not found at {ActualInstalledPaPath}; skipping backup", actualInstalledPaPath);
                }
            }
            catch (Exception e)
            {
                Log.Error("Cannot create directory or backup {ActualInstalledPaPath}: {EMessage}", actualInstalledPaPath, e.Message);
                throw;
            }

            if (rollback != null)
            {
                rollback.AddStep(RollbackSteps.RestoreProgramFiles);
            }

            // Extract zip into Program Directory
            StatusUpdate("Extracting Files into " + canonicalPath + "...", NotificationTypeId.Information);

            // Extracts only the embedded resources under `paRelativePath`, into the canonical
            // location. A legacy-named folder deleted above is therefore replaced at the new name.
            InstallerHelper.ExtractFilesTo(destinationDirectory, this.configurations.EmbeddedResources, Log, paRelativePath);
        }

        /// <summary>
        /// PA paths are version-templated in embedded resources, but older PA installations may live on disk under a legacy-prefixed directory.
        /// </summary>
        private static string ResolveActualInstalledPaPath(string destinationDirectory, string canonicalPath, string paRelativePath)
        {
            // Prefers the canonical folder when it exists. Otherwise it tries the same relative
            // path with the new name prefix swapped for the legacy one.
            if (Directory.Exists(canonicalPath))
                return canonicalPath;

            var legacyRelativePath = paRelativePath.Replace("Dratavo.Connect.", "Dratavo.IoT.");
            // If the swap changed nothing, there is no legacy form to look for, so the canonical
            // path is returned.
            if (string.Equals(legacyRelativePath, paRelativePath, StringComparison.Ordinal))
                return canonicalPath;

            var legacyPath = Path.Combine(destinationDirectory, legacyRelativePath);
            if (Directory.Exists(legacyPath))
            {
                Log.Information("Canonical PA path {CanonicalPath} not found on disk; falling back to legacy path {LegacyPath} for backup and cleanup", canonicalPath, legacyPath);
                return legacyPath;
            }

            // When neither folder exists, the canonical path is returned, and callers then find no
            // folder to back up.
            return canonicalPath;
        }

        /// <summary>
        /// Deletes every direct subfolder and then the folder itself, each through the retrying
        /// `DeleteDirectory`, so failures are logged rather than thrown.
        /// </summary>
        private void DeleteProgramFiles(string targetDirectory)
        {
            var deletionTargetDirs = new HashSet<string>(Directory.EnumerateDirectories(targetDirectory));

            foreach (var dirToDelete in deletionTargetDirs)
            {
                DeleteDirectory(dirToDelete);
            }

            DeleteDirectory(targetDirectory);
        }

        /// <summary>
        /// Starts from every subfolder of the target and drops those belonging to services that
        /// must stay. Everything left is deleted. The install directory from configuration is the
        /// default target.
        /// </summary>
        private void DeleteRedundantProgramFiles(IEnumerable<ServiceNamesEnum> mandatoryServices, string targetDirectory = null)
        {
            targetDirectory = targetDirectory ?? this.configurations.InstallDir;

            Log.Debug("Deleting files that won't be needed in {TargetDirectory}...", targetDirectory);

            var subDirPaths = new HashSet<string>(Directory.EnumerateDirectories(targetDirectory));

            foreach (var service in mandatoryServices)
            {
                if (configurations.ServiceConfigs.TryGetValue(service, out var svcConfig))
                {
                    bool isServiceAlreadyInstalledOrWillBeInstalled = false;
                    // When installing or updating, a service is kept if it is selected or was
                    // already installed.
                    if (configurations.SetupMethod != InstallMode.Uninstall)
                    {
                        isServiceAlreadyInstalledOrWillBeInstalled = svcConfig.Install || previouslyInstalledComponents.Contains(service);
                    }
                    else if (configurations.SetupMethod == InstallMode.Uninstall)
                    {
                        // During uninstall, `Install` marks what is being removed. So a service is
                        // kept only when it was installed before and is not being removed.
                        isServiceAlreadyInstalledOrWillBeInstalled = !svcConfig.Install && previouslyInstalledComponents.Contains(service);
                    }

                    if (isServiceAlreadyInstalledOrWillBeInstalled)
                    {
                        var svcRootFolderName = FileSystem.GetRootFolder(svcConfig.RelativePath);
                        var fullDir = Path.Combine(targetDirectory, svcRootFolderName);

                        // Matches the service's root folder exactly or as a dotted prefix.
                        // Example: root "X" keeps "X" and "X.Data" but not "XY".
                        subDirPaths.RemoveWhere(x => x.Equals(fullDir) || x.StartsWith(fullDir + "."));

                        // Special Case for DB-possible components
                        if (service == ServiceNamesEnum.SOTICONNECTMS ||
                            service == ServiceNamesEnum.SOTICONNECTFSS)
                        {
                            // For the management and file store services, every folder ending in
                            // ".Database" is kept, whichever service it belongs to.
                            subDirPaths.RemoveWhere(x => x.EndsWith(".Database"));
                        }
                    }
                }
            }

            // With a non-empty keep list, every ".Watchdog" folder is spared. With an empty list
            // they are deleted along with the rest.
            if (mandatoryServices.Any())
            {
                // Remove all watchdog except the one we might still need
                subDirPaths.RemoveWhere(x => x.EndsWith(".Watchdog"));
            }

            foreach (var dirToDelete in subDirPaths)
            {
                DeleteDirectory(dirToDelete);
            }
        }

        /// <summary>
        /// On uninstall only, deletes the settings folder under program data for each service
        /// flagged `Install`, meaning each one being removed.
        /// </summary>
        private void DeleteRedundantProgramData()
        {
            Log.Debug("Cleaning up Program Data");

            if (configurations.SetupMethod != InstallMode.Uninstall)
            {
                return;
            }

            var programDataPath = Paths.GetPathConnect();

            // Services with a blank settings path are skipped. Each remaining path is combined
            // with the program data root and deleted with retries.
            configurations.ServiceConfigs.Values.Where(x => x.Install)
                .Where(x => !string.IsNullOrWhiteSpace(x.AppSettingsDestinationPath)).Select(x => Path.Combine(programDataPath, x.AppSettingsDestinationPath))
                .ToList().ForEach(DeleteDirectory);

            Log.Debug("Cleaning up Program Data finished");
        }

        /// <summary>
        /// For each program-data folder whose name starts with the simulator prefix, deletes every
        /// subfolder except the simulator settings folder. Files and the prefixed folder itself are
        /// left in place.
        /// </summary>
        private void DeleteSimulatorProgramData()
        {
            var programDataPath = Paths.GetPathConnect();

            // Settings folders of services flagged `Install` are collected so those prefixed
            // folders can be skipped below.
            var subDirPaths = configurations.ServiceConfigs.Values.Where(x => x.Install)
                .Where(x => !string.IsNullOrWhiteSpace(x.AppSettingsDestinationPath))
                .Select(x => Path.Combine(programDataPath, x.AppSettingsDestinationPath)).ToList();

            var enumOptions = new System.IO.EnumerationOptions
            {
                IgnoreInaccessible = true,
            };

            // Inaccessible entries are ignored rather than throwing, both here and in the inner
            // listing.
            foreach (var directory in Directory.EnumerateDirectories(programDataPath, $"{InstallerUiConstants.SimDirPrefix}*", enumOptions))
            {
                // Don't touch the main directory or any subdirectories by that app if it exists
                if (subDirPaths.Any(x => x == directory))
                    continue;

                foreach (var dirPath in Directory.EnumerateDirectories(directory, "*", enumOptions))
                {
                    // The settings folder name is compared without regard to case. Only that one
                    // subfolder survives in each prefixed folder.
                    if (!string.Equals(Path.GetFileName(dirPath), InstallerUiConstants.SimSettingsDirName, StringComparison.OrdinalIgnoreCase))
                    {
                        DeleteDirectory(dirPath);
                    }
                }
            }
        }
    }
}
