#define CODE_ANALYSIS

using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.ModelBinding;

using log4net;

using Dratavo.HelpDesk.Framework.Client.Connection;
using Dratavo.HelpDesk.Framework.Client.Models;
using Dratavo.HelpDesk.Framework.Configuration.Providers;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.RestApi.Controllers;
using Dratavo.HelpDesk.Framework.RestApi.Security;
using Dratavo.HelpDesk.Framework.RestApi.ModelBinders;
using Dratavo.HelpDesk.Framework.SelfHost.Swagger;
using Dratavo.HelpDesk.Service.Contracts.Device;
using Dratavo.HelpDesk.Service.Contracts.Snapshot;
using Dratavo.HelpDesk.Service.Snapshot.RestApi.Providers;

namespace Dratavo.HelpDesk.Service.Snapshot.RestApi.Controllers
{
    /// <summary>
    /// Represents a controller for handling snapshot-related RESTful API requests.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "By Design")]
    [RoutePrefix("")]
    [Authorize]
    [LicenseAuthorize(Framework.Security.LicenseStatus.NotActivated)]
    public class SnapshotController
        : BasicController, ISnapshotService
    {
        #region Properties

        /// <summary>
        /// One logger is shared by all controller instances, since Web API creates a controller per
        /// request.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(SnapshotController));

        /// <summary>
        /// Gets the provider for work with device snapshots.
        /// </summary>
        private ISnapshotProvider SnapshotProvider { get; set; }

        /// <summary>
        /// Gets the provider that works with snapshot configuration.
        /// </summary>
        private IConfigurationProvider ConfigurationProvider { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="SnapshotController"/> class.
        /// </summary>
        /// <param name="snapshotProvider">The provider for work with device snapshots.</param>
        /// <param name="configurationProvider">The provider that works with snapshot configuration.</param>
        public SnapshotController(
            ISnapshotProvider snapshotProvider,
            IConfigurationProvider configurationProvider)
        {
            // Dependencies are stored without null checks and are expected to be supplied by the
            // container.
            this.SnapshotProvider = snapshotProvider;
            this.ConfigurationProvider = configurationProvider;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the snapshots of the knox protected devices enrolled in the MobiControl.
        /// </summary>
        [HttpGet]
        [Route("")]
        public Task<IEnumerable<SnapshotModel>> GetDeviceSnapshots()
        {
            // Each snapshot action checks the "Snapshot" switch first and answers with
            // NotFoundException when it is off, so the routes look absent rather than forbidden.
            Log.TraceBegin();

            if (!FeatureToggles.IsEnabled("Snapshot"))
            {
                Log.ErrorFormat("{0} feature is not enabled.", "Snapshot");
                // Throwing here skips TraceEnd, so a trace begin without an end marks a request
                // refused by the switch.
                throw new NotFoundException();
            }

            var result = SnapshotProvider.GetDeviceSnapshots();

            Log.TraceEnd();

            // The provider call is synchronous; the result is only wrapped in a completed task to
            // match the service contract.
            return Task.FromResult(result);
        }

        /// <summary>
        /// Gets the device snapshot by specified identifier.
        /// </summary>
        /// <param name="id">The unique identifier of device.</param>
        [HttpGet]
        [Route("{id}")]
        public Task<SnapshotModel> GetDeviceSnapshot(int id)
        {
            Log.TraceBegin();

            if (!FeatureToggles.IsEnabled("Snapshot"))
            {
                Log.ErrorFormat("{0} feature is not enabled.", "Snapshot");
                throw new NotFoundException();
            }

            // The id is passed on as a snapshot identifier, not a device identifier, despite the
            // parameter description.
            var result = SnapshotProvider.GetDeviceSnapshot(id);

            Log.TraceEnd();

            return Task.FromResult(result);
        }

        /// <summary>
        /// Creates a snapshot of the knox protected device.
        /// </summary>
        /// <param name="deviceModel">The device model.</param>
        /// <param name="mcTokens">The access token for calling MobiControl API.</param>
        /// <returns>The device snapshot.</returns>
        [HttpPost]
        [Route("")]
        [LicenseAuthorize(Framework.Security.LicenseStatus.Trial)]
        [HttpHeader(Name = "hd-mc-tokens", Required = false)]
        public async Task<SnapshotModel> CreateDeviceSnapshot([FromBody]DeviceModel deviceModel, [ModelBinder(typeof(FromHeaderJsonModelBinder), Name = "hd-mc-tokens")]Dictionary<string, string> mcTokens)
        {
            Log.TraceBegin();

            if (!FeatureToggles.IsEnabled("Snapshot"))
            {
                Log.ErrorFormat("{0} feature is not enabled.", "Snapshot");
                throw new NotFoundException();
            }

            // The tokens header is optional, so mcTokens may be null when the provider is called.
            var result = await SnapshotProvider.CreateDeviceSnapshot(deviceModel, mcTokens);

            Log.TraceEnd();

            return result;
        }

        /// <summary>
        /// Updates a snapshot of the knox protected device.
        /// </summary>
        /// <param name="mcTokens">The MobiControl tokens.</param>
        /// <param name="id">The snapshot identifier.</param>
        /// <returns>The device snapshot.</returns>
        [HttpPut]
        [Route("{id}")]
        [LicenseAuthorize(Framework.Security.LicenseStatus.Trial)]
        [HttpHeader(Name = "hd-mc-tokens", Required = false)]
        public async Task<SnapshotModel> UpdateDeviceSnapshot(int id, [ModelBinder(typeof(FromHeaderJsonModelBinder), Name = "hd-mc-tokens")]Dictionary<string, string> mcTokens)
        {
            Log.TraceBegin();

            if (!FeatureToggles.IsEnabled("Snapshot"))
            {
                Log.ErrorFormat("{0} feature is not enabled.", "Snapshot");
                throw new NotFoundException();
            }

            // Refreshing reuses the stored snapshot id; the optional tokens header may again be
            // null here.
            var result = await SnapshotProvider.UpdateDeviceSnapshot(id, mcTokens);

            Log.TraceEnd();

            return result;
        }

        /// <summary>
        /// Modifies the snapshot configuration.
        /// </summary>
        /// <param name="snapshotConfiguration">The snapshot configuration.</param>
        [HttpPut]
        [Route("config")]
        public Task<SnapshotConfig> UpdateSnapshotConfiguration(SnapshotConfig snapshotConfiguration)
        {
            // The configuration actions have no feature switch check, so settings stay readable
            // and writable when the snapshot feature is off.
            Log.TraceBegin();

            // A missing or unreadable body binds to null and is rejected before the configuration
            // is written.
            if (snapshotConfiguration == null) throw new System.ArgumentNullException("snapshotConfiguration");

            // The value returned by the provider, not the request body, is sent back to the
            // caller.
            var result = ConfigurationProvider.UpdateConfiguration(snapshotConfiguration);

            Log.TraceEnd();

            return Task.FromResult(result);
        }

        /// <summary>
        /// Gets the snapshot configuration.
        /// </summary>
        [HttpGet]
        [Route("config")]
        public SnapshotConfig GetSnapshotConfiguration()
        {
            Log.TraceBegin();

            // Also answers while the feature switch is off, and is synchronous unlike the other
            // actions.
            var result = ConfigurationProvider.ReadConfiguration<SnapshotConfig>();

            Log.TraceEnd();

            return result;
        }

        /// <summary>
        /// Sets the saved state of the device snapshot.
        /// </summary>
        /// <param name="id">The snapshot identifier.</param>
        /// <param name="value">The saved state.</param>
        /// <returns>The updated snapshot.</returns>
        [HttpPut]
        [Route("{id}/isSaved")]
        [LicenseAuthorize(Framework.Security.LicenseStatus.Trial)]
        public async Task<SnapshotModel> SaveDeviceSnapshot(int id, Framework.Client.Models.ValueModel<bool> value)
        {
            // Changing the saved state needs the Trial licence level on top of the controller-wide
            // licence check.
            Log.TraceBegin();

            if (!FeatureToggles.IsEnabled("Snapshot"))
            {
                Log.ErrorFormat("{0} feature is not enabled.", "Snapshot");
                throw new NotFoundException();
            }

            // The body is read without a null check, so a missing body fails here as a null
            // dereference rather than a validation error.
            var result = await SnapshotProvider.SaveDeviceSnapshot(id, value.Value);

            Log.TraceEnd();

            return result;
        }

        /// <summary>
        /// Cleans up all expired snapshots.
        /// </summary>
        [HttpDelete]
        [Route("cleanup")]
        public void CleanupSnapshots()
        {
            // Cleanup requires no extra licence level beyond the controller-wide check, unlike
            // create, update and save.
            Log.TraceBegin();

            if (!FeatureToggles.IsEnabled("Snapshot"))
            {
                Log.ErrorFormat("{0} feature is not enabled.", "Snapshot");
                throw new NotFoundException();
            }

            // Which snapshots count as expired is decided by the provider; nothing is returned to
            // say how many were removed.
            SnapshotProvider.DeleteExpiredSnapshots();

            Log.TraceEnd();
        }

        #endregion
    }
}
