/*
 * Builds a point-in-time snapshot of one device by querying the MobiControl public API and storing
 * each response string under a section key. GetDeviceSnapshotFromMobiControlAsync first chooses
 * the client and token. That is the injected primary client with the caller's identity token, or,
 * when the connections toggle is on, a per-connection client with its own token and the device's
 * MobiControl id. It then fetches the full device details once, which must succeed. The nine
 * remaining sections are fetched in parallel, and a slow or failed section is simply left out.
 */
namespace Dratavo.HelpDesk.Service.Snapshot.RestApi.Providers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Security.Claims;
    using System.Threading;
    using System.Threading.Tasks;

    using log4net;

    using Dratavo.HelpDesk.Framework.Client.Connection;
    using Dratavo.HelpDesk.Framework.Client.MobiControl;
    using Dratavo.HelpDesk.Framework.Core;
    using Dratavo.HelpDesk.Framework.Security;
    using Dratavo.HelpDesk.Framework.Security.Extensions;
    using Dratavo.HelpDesk.Service.Contracts.Device;
    using Dratavo.HelpDesk.Service.Contracts.Snapshot;

    public class SnapshotAcquisitionProvider : ISnapshotAcquisitionProvider
    {
        #region  Constructors and Destructors
        public SnapshotAcquisitionProvider(
            IMcPublicService mCPublicService,
            IDictionary<int, IMcPublicService> mcPublicClients,
            ClaimsIdentity identity)
        {
            this.MCPublicService = mCPublicService;
            this.McPublicClients = mcPublicClients;
            this.Identity = identity;
        }
        #endregion

        #region  Public Properties
        public IMcPublicService MCPublicService { get; set; }

        public ClaimsIdentity Identity { get; set; }
        #endregion

        #region   Properties

        /// <summary>
        /// Clients for external MobiControl connections, keyed by connection id; the key is matched
        /// against DeviceModel.McConnectionId.
        /// </summary>
        private IDictionary<int, IMcPublicService> McPublicClients { get; }

        #endregion

        #region  Methods

        /// <summary>
        /// Calls MobiControl Public API to get the data from MDM. 
        /// </summary>
        /// <param name="deviceModel">
        /// The device Model.
        /// </param>
        /// <param name="mcTokens">
        /// A dictionary containing MobiControl authentication tokens. Dictionary key will match the AccountMobiControl's Key.
        /// </param>
        /// <returns>
        /// The <see cref="Task" />.
        /// </returns>
        public async Task<SnapshotModel> GetDeviceSnapshotFromMobiControlAsync(DeviceModel deviceModel, Dictionary<string, string> mcTokens)
        {
            Log.TraceBegin();
            if (deviceModel == null)
            {
                throw new ArgumentNullException("deviceModel");
            }

            // A device with no DeviceId is rejected before any client is touched, since that id is
            // both the lookup key on the primary server and the snapshot's own id.
            if (string.IsNullOrEmpty(deviceModel.DeviceId))
            {
                throw new InvalidInputException("DeviceId");
            }

            var deviceId = deviceModel.DeviceId;

            var result = new Dictionary<string, string>();

            // Starts as the primary client; the two blocks below may give it a new token or swap
            // it for an external connection's client, and whatever is left is used for every
            // request that follows.
            var mcPublicService = this.MCPublicService;

            if (this.Identity != null && this.Identity.HasMobiControlClaims() && this.MCPublicService != null)
            {
                // The caller's MobiControl token is applied to the shared primary client instance,
                // so it replaces whatever token that instance carried before.
                var token = this.Identity.GetMobiControlAuthToken();
                mcPublicService.Connection.ApplyToken(token);
            }

            // All four conditions are needed to route to an external server: the toggle, a
            // connection id, a token dictionary and the device's id on that server; otherwise the
            // primary client and DeviceId stay in effect.
            if (FeatureToggles.IsEnabled("MobiControlConnections") &&
                deviceModel.McConnectionId != null && mcTokens != null && !string.IsNullOrEmpty(deviceModel.McDeviceId))
            {
                // FirstOrDefault on the dictionary yields a default pair, whose Value is null,
                // when no key matches; that null fails the check below and keeps the primary
                // client.
                var mc = this.McPublicClients?.FirstOrDefault(connection => connection.Key == deviceModel.McConnectionId.GetValueOrDefault());
                // Token keys are the connection id as text, matched case-insensitively; for
                // McConnectionId 7 the token under key "7" is paired with the client under key 7.
                var accountMcToken = mcTokens?.FirstOrDefault(t =>
                        t.Key.Equals(deviceModel.McConnectionId.ToString(), StringComparison.OrdinalIgnoreCase));

                // Both a client and a non-empty token are required; with either missing, the
                // switch is skipped silently rather than failing.
                if (mc.Value.Value != null && !string.IsNullOrEmpty(accountMcToken.Value.Value))
                {
                    mcPublicService = mc.Value.Value;
                    mcPublicService.Connection.ApplyToken(accountMcToken.Value.Value);
                    // On an external server the device is looked up by McDeviceId, while the
                    // snapshot above still records DeviceId as its identity.
                    deviceId = deviceModel.McDeviceId;
                }
            }

            var deviceSnapshot = new SnapshotModel
            {
                DeviceId = deviceModel.DeviceId,
                McDeviceId = deviceModel.McDeviceId,
                McConnectionId = deviceModel.McConnectionId
            };

            var deviceInfo = await GetDeviceInfoAsync(mcPublicService, deviceId);
            // Full details are mandatory and an empty string aborts the snapshot, while the
            // sections fetched next are optional.
            if (string.IsNullOrEmpty(deviceInfo))
            {
                throw new InvalidOperationException("Failed to obtain device info from MobiControl");
            }

            result.Add("DeviceDetails", deviceInfo);

            var deviceDetails = await GetDeviceDetailsAsync(mcPublicService, deviceId);

            // Section keys are nine fixed distinct names, none equal to "DeviceDetails", so Add
            // cannot hit a duplicate.
            foreach (var deviceDetail in deviceDetails)
            {
                result.Add(deviceDetail.Key, deviceDetail.Value);
            }

            deviceSnapshot.RawData = result;
            // Local server time, stamped after all requests finished rather than when they
            // started.
            deviceSnapshot.SnapshotDate = DateTime.Now;

            Log.TraceEnd();
            return deviceSnapshot;
        }

        /// <summary>
        /// The get device info from mobi control.
        /// </summary>
        /// <param name="mcPublicService">
        /// The device's mcPublicService.
        /// </param>
        /// <param name="deviceId">
        /// The device id.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        /// <exception cref="InvalidOperationException">
        /// </exception>
        /// <exception cref="RestRequestException">
        /// </exception>
        private static async Task<string> GetDeviceInfoAsync(
            IMcPublicService mcPublicService,
            string deviceId)
        {
            var deviceInfo = string.Empty;
            try
            {
                deviceInfo = await mcPublicService.GetDeviceFullDetails(deviceId);
            }
            catch (RestRequestException exception)
            {
                // Forbidden keeps its status so the caller can tell an access or missing-device
                // problem apart; every other REST failure is logged with its cause and rethrown as
                // InternalServerError, and exceptions of other types pass through unchanged.
                if (exception.StatusCode == HttpStatusCode.Forbidden)
                {
                    Log.Warn("User is not authorized to view device");
                    throw new RestRequestException(
                        "User is not authorized to view device or the device do not exist",
                        HttpStatusCode.Forbidden);
                }

                Log.Error("Request to MobiControl failed.", exception);
                throw new RestRequestException("Failed to obtain device from server", HttpStatusCode.InternalServerError);
            }

            return deviceInfo;
        }

        /// <summary>
        /// The Get device details from mobi control.
        /// </summary>
        /// <param name="mcPublicService">
        /// The mcPublicService.
        /// </param>
        /// <param name="deviceId">
        /// The device id.
        /// </param>
        /// <returns>
        /// The
        ///     <see cref="Task" />.
        /// </returns>
        /// <exception cref="Exception">
        /// </exception>
        private static async Task<Dictionary<string, string>> GetDeviceDetailsAsync(
            IMcPublicService mcPublicService,
            string deviceId)
        {
            var result = new Dictionary<string, string>();
            // Maps each section name to its running request so a finished task can be traced back
            // to its key.
            var snapshotTasks = new Dictionary<string, Task<string>>();

            var cts = new CancellationTokenSource();
            // The 15-second deadline is only read at the top of each loop pass; once it has
            // passed, tasks still running are abandoned and their sections are absent from the
            // result.
            cts.CancelAfter(15000);

            // Task.Run starts all nine requests at once on the thread pool, all sharing the same
            // client and the token applied to it.
            snapshotTasks.Add("Profiles", Task.Run(async () => await mcPublicService.GetDeviceProfiles(deviceId)));
            snapshotTasks.Add("Rules", Task.Run(async () => await mcPublicService.GetDeviceRules(deviceId)));
            snapshotTasks.Add("Files", Task.Run(async () => await mcPublicService.GetContentFiles(deviceId)));
            snapshotTasks.Add("Applications", Task.Run(async () => await mcPublicService.GetDeviceApplications(deviceId)));
            snapshotTasks.Add("Configuration", Task.Run(async () => await mcPublicService.GetDeviceConfigs(deviceId)));
            snapshotTasks.Add("Certificates", Task.Run(async () => await mcPublicService.GetDeviceCertificates(deviceId)));
            snapshotTasks.Add("Notes", Task.Run(async () => await mcPublicService.GetDeviceNotes(deviceId)));
            snapshotTasks.Add("Quarantine", Task.Run(async () => await mcPublicService.GetQuarantineFiles(deviceId)));
            snapshotTasks.Add("Packages", Task.Run(async () => await mcPublicService.GetPackages(deviceId)));

            try
            {
                while (snapshotTasks.Count > 0)
                {
                    if (cts.IsCancellationRequested)
                    {
                        break;
                    }

                    // WhenAny returns the first task to finish, whether it succeeded, faulted or
                    // was cancelled, and does not throw itself.
                    var finishedTask = await Task.WhenAny(snapshotTasks.Values);
                    // Each entry holds a distinct task object, so exactly one pair matches.
                    var key = snapshotTasks.Single(pair => pair.Value == finishedTask).Key;

                    // Faulted or cancelled requests are dropped without logging, so a failed
                    // section is just missing from the snapshot.
                    if (finishedTask.Status == TaskStatus.RanToCompletion)
                    {
                        // Awaiting an already completed task only unwraps its string without
                        // waiting.
                        var taskResult = await finishedTask;
                        result.Add(key, taskResult);
                    }

                    // Removing the task whatever its outcome shrinks the set, so the loop ends
                    // once every request has finished or the deadline has passed.
                    snapshotTasks.Remove(key);
                }
            }
            catch (RestRequestException exception)
            {
                Log.Error("Error reading device details from MobiControl.", exception);
            }

            return result;
        }
        #endregion

        #region Static Fields

        /// <summary>
        /// Trace Logger
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(SnapshotAcquisitionProvider));
        #endregion
    }
}
