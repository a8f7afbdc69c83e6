namespace Dratavo.HelpDesk.Service.Snapshot.RestApi.Providers
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Security.Claims;
    using System.Threading.Tasks;

    using log4net;

    using Dratavo.HelpDesk.Framework.Client.Connection;
    using Dratavo.HelpDesk.Framework.Client.MobiControl;
    using Dratavo.HelpDesk.Framework.Core;
    using Dratavo.HelpDesk.Framework.Security;
    using Dratavo.HelpDesk.Framework.Security.Extensions;
    using Dratavo.HelpDesk.Service.Contracts.Device;
    using Dratavo.HelpDesk.Service.Contracts.Snapshot;
    using Dratavo.HelpDesk.Service.Snapshot.Database.Interface;
    using Dratavo.HelpDesk.Service.Snapshot.RestApi.Models;

    /// <summary>
    /// The snapshot provider.
    /// </summary>
    public partial class SnapshotProvider : ISnapshotProvider
    {
        #region Static Fields

        /// <summary>
        /// The log.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(SnapshotProvider));

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SnapshotProvider"/> class.
        /// </summary>
        /// <param name="transformationProvider">
        /// The snapshot transformation provider.
        /// </param>
        /// <param name="snapshotDataProvider">
        /// The snapshot Data Provider.
        /// </param>
        /// <param name="snapshotSectionDataProvider">
        /// The snapshot section data provider.
        /// </param>
        /// <param name="snapshotAcquisitionProvider">
        /// The snapshot acquisition provider.
        /// </param>
        /// <param name="mcPublicService">
        /// The default mobicontrol webclient.
        /// </param>
        /// <param name="mcPublicClients">
        /// The dictionary of mobicontrol webclients.
        /// </param>
        /// <param name="identity">
        /// MobiControl identity
        /// </param>
        /// <param name="snapshotConfig">
        /// DRATAVO Snapshot configuration.
        /// </param>
        public SnapshotProvider(
            ISnapshotTransformationProvider transformationProvider, 
            ISnapshotDataProvider snapshotDataProvider, 
            ISnapshotSectionDataProvider snapshotSectionDataProvider, 
            ISnapshotAcquisitionProvider snapshotAcquisitionProvider, 
            IMcPublicService mcPublicService, 
            IDictionary<int, IMcPublicService> mcPublicClients, 
            ClaimsIdentity identity, 
            SnapshotConfig snapshotConfig)
        {
            this.TransformationProvider = transformationProvider;
            this.SnapshotDataProvider = snapshotDataProvider;
            this.SnapshotSectionDataProvider = snapshotSectionDataProvider;
            this.MCPublicService = mcPublicService;
            this.McPublicClients = mcPublicClients;
            this.SnapshotConfig = snapshotConfig;
            this.SnapshotAcquisitionProvider = snapshotAcquisitionProvider;
            // The MobiControl token is applied to the default client only when the caller's
            // identity carries MobiControl claims. The clients in McPublicClients are left
            // untouched.
            if (identity != null && identity.HasMobiControlClaims() && this.MCPublicService != null)
            {
                var mcClientAuthToken = identity.GetMobiControlAuthToken();
                this.MCPublicService.Connection.ApplyToken(mcClientAuthToken);
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the st transformation provider.
        /// </summary>
        public ISnapshotTransformationProvider TransformationProvider { get; set; }

        /// <summary>
        /// Gets or sets the snapshot acquisition provider.
        /// </summary>
        public ISnapshotAcquisitionProvider SnapshotAcquisitionProvider { get; set; }

        /// <summary>
        /// Gets or sets the Snapshot section data provider.
        /// </summary>
        public ISnapshotSectionDataProvider SnapshotSectionDataProvider { get; set; }

        /// <summary>
        /// The mc public service.
        /// </summary>
        public IMcPublicService MCPublicService { get; set; }

        /// <summary>
        /// Gets or sets the snapshot data provider.
        /// </summary>
        public ISnapshotDataProvider SnapshotDataProvider { get; set; }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the m c public clients.
        /// </summary>
        private IDictionary<int, IMcPublicService> McPublicClients { get; }



        /// <summary>
        /// Gets or sets the snapshot config.
        /// </summary>
        private SnapshotConfig SnapshotConfig { get; set; }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Gets a list of snapshot reports
        /// </summary>
        /// <returns>
        /// The <see cref="SnapshotModel"/>.
        /// </returns>
        public IEnumerable<SnapshotModel> GetDeviceSnapshots()
        {
            var reportSummaries = this.SnapshotDataProvider.GetAll();
            // A null result from storage is reported as not found. An empty list is returned as it
            // is.
            if (reportSummaries == null)
            {
                throw new NotFoundException();
            }

            // Mapping is deferred, so each row is converted only as the result is enumerated.
            return reportSummaries.Select(s => s.ToModel());
        }

        /// <summary>
        /// Gets a specific snapshot by its Snapshot id
        /// </summary>
        /// <param name="snapshotId">
        /// The unique id of the snapshot
        /// </param>
        /// <returns>
        /// The <see cref="SnapshotModel"/>.
        /// </returns>
        /// <exception cref="NotFoundException">
        /// The snapshot does not exist.
        /// </exception>
        public SnapshotModel GetDeviceSnapshot(int snapshotId)
        {
            var snapshotData = this.SnapshotDataProvider.Get(snapshotId);

            if (snapshotData == null)
            {
                throw new NotFoundException();
            }

            var snapshotSections = this.SnapshotSectionDataProvider.GetData(snapshotId);

            var dataSections = new Dictionary<string, string>();

            foreach (var sectionRow in snapshotSections)
            {
                // Dictionary.Add throws if the same DataKey appears twice for one snapshot. This
                // means section keys must be unique per snapshot.
                dataSections.Add(sectionRow.DataKey, sectionRow.Data);
            }

            var originalSnapshot = snapshotData.ToModel();

            return this.TransformationProvider.TransformSnapshot(originalSnapshot, dataSections);
        }

        /// <summary>
        /// The get device snapshot sections.
        /// </summary>
        /// <param name="snapshotId">
        /// The snapshot id.
        /// </param>
        /// <param name="originalSnapshot">
        /// The original Snapshot.
        /// </param>
        /// <returns>
        /// The <see cref="SnapshotModel"/>.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// The original snapshot is null.
        /// </exception>
        public SnapshotModel GetDeviceSnapshotSections(int snapshotId, SnapshotModel originalSnapshot)
        {
            if (originalSnapshot == null)
            {
                throw new ArgumentNullException(nameof(originalSnapshot));
            }

            var snapshotSections = this.SnapshotSectionDataProvider.GetData(snapshotId);

            // The caller's model is changed in place and then returned. A null RawData is replaced
            // with an empty dictionary.
            if (originalSnapshot.RawData == null)
            {
                originalSnapshot.RawData = new Dictionary<string, string>();
            }

            foreach (var sectionRow in snapshotSections)
            {
                // Add throws if RawData already holds one of these keys. It will also throw if the
                // method is called twice on the same model.
                originalSnapshot.RawData.Add(sectionRow.DataKey, sectionRow.Data);
            }

            return originalSnapshot;
        }

        /// <summary>
        /// Gets the specific device snapshot data by the snapshot id and section key.
        /// </summary>
        /// <param name="snapshotId">
        /// The snapshot id.
        /// </param>
        /// <param name="sectionKey">
        /// The section key.
        /// </param>
        /// <param name="originalSnapshot">
        /// The original snapshot.
        /// </param>
        /// <returns>
        /// The <see cref="SnapshotModel"/>.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// The original snapshot is null.
        /// </exception>
        public SnapshotModel GetDeviceSnapshotSection(int snapshotId, string sectionKey, SnapshotModel originalSnapshot)
        {
            if (originalSnapshot == null)
            {
                throw new ArgumentNullException(nameof(originalSnapshot));
            }

            var snapshotSection = this.SnapshotSectionDataProvider.GetBySectionName(snapshotId, sectionKey);

            if (originalSnapshot.RawData == null)
            {
                originalSnapshot.RawData = new Dictionary<string, string>();
            }

            // This throws if sectionKey is already present in RawData. It also fails if no section
            // with that key exists, because snapshotSection.Data is read without a null check.
            originalSnapshot.RawData.Add(sectionKey, snapshotSection.Data);

            return originalSnapshot;
        }

        /// <summary>
        /// The Business / Service logic to extract, transform and populate the snapshot data for the requested device
        /// This needs to be invoked from a caller(Snapshot host) asynchronously to avoid blocking
        /// </summary>
        /// <param name="deviceModel">
        /// The device to take the snapshot of.
        /// </param>
        /// <param name="mcTokens">
        /// The mobicontrol authorization tokens.
        /// </param>
        /// <returns>
        /// The <see cref="SnapshotModel"/>.
        /// </returns>
        public async Task<SnapshotModel> CreateDeviceSnapshot(
            DeviceModel deviceModel,
            Dictionary<string, string> mcTokens)
        {
            Log.TraceBegin();
            var snapshot = await this.SnapshotAcquisitionProvider.GetDeviceSnapshotFromMobiControlAsync(
                               deviceModel,
                               mcTokens);

            var deviceData = snapshot.RawData;
            var data = snapshot.ToData();
            // The snapshot row must be inserted first, because the section rows below use
            // data.SnapshotId. The Insert call is expected to fill in that id.
            this.SnapshotDataProvider.Insert(data);

            foreach (var device in deviceData)
            {
                var deviceInfo = new SnapshotSectionsData
                {
                                  SnapshotId = data.SnapshotId, 
                                  Data = device.Value, 
                                  DataKey = device.Key
                };
                this.SnapshotSectionDataProvider.Insert(deviceInfo);
            }
            // Read the snapshot back from storage so the caller gets the same transformed model
            // that GetDeviceSnapshot returns. The in-memory acquisition result is not returned.
            var snapshotModel = this.GetDeviceSnapshot(data.SnapshotId);
            Log.TraceEnd();
            return snapshotModel;
        }

        /// <summary>
        /// Updates specific snapshot by its Snapshot id
        /// </summary>
        /// <param name="snapshotId">
        ///  The unique id of the snapshot
        /// </param>
        /// <param name="mcTokens">
        /// The mobicontrol authorization tokens.
        /// </param>
        /// <returns>
        /// The <see cref="SnapshotModel"/>.
        /// </returns>
        /// <exception cref="InvalidInputException">
        /// The snapshot is saved and can't be updated.
        /// </exception>
        public async Task<SnapshotModel> UpdateDeviceSnapshot(int snapshotId, Dictionary<string, string> mcTokens)
        {
            Log.TraceBegin();

            var exisitngSnapshot = this.GetDeviceSnapshot(snapshotId);

            // Saved snapshots are frozen. They must be unsaved through SaveDeviceSnapshot before
            // they can be refreshed.
            if (exisitngSnapshot.IsSaved)
            {
                throw new InvalidInputException(
                    string.Format(CultureInfo.InvariantCulture, "Snapshot {0} is saved and can't be updated!", snapshotId));
            }

            // Rebuild just enough of a device to query the management server again. That is the
            // device id, the management server device id and the connection id taken from the
            // stored snapshot.
            var deviceModel = new DeviceModel
                                  {
                                      DeviceId = exisitngSnapshot.DeviceId,
                                      McDeviceId = exisitngSnapshot.McDeviceId,
                                      McConnectionId = exisitngSnapshot.McConnectionId
                                  };
            var snapshot = await this.SnapshotAcquisitionProvider.GetDeviceSnapshotFromMobiControlAsync(
                                            deviceModel,
                                            mcTokens);
            var data = snapshot.ToData();
            // The acquired snapshot is new, so it takes on the stored id here. This makes the
            // update hit the existing row instead of another one.
            data.SnapshotId = exisitngSnapshot.SnapshotId;

            // Only the IsSaved column is kept out of the refresh, so the saved flag on the
            // existing row is not overwritten by the freshly acquired data.
            this.SnapshotDataProvider.Update(data, IgnoreUpdateableColumnsExcept(SnapshotDataColumns.IsSaved));

            foreach (var deviceInfo in snapshot.RawData)
            {
                var section = new SnapshotSectionsData
                                  {
                                      SnapshotId = data.SnapshotId,
                                      Data = deviceInfo.Value,
                                      DataKey = deviceInfo.Key
                                  };

                this.SnapshotSectionDataProvider.Update(section, SnapshotSectionDataColumns.None);
            }

            var snapshotModel = this.GetDeviceSnapshot(data.SnapshotId);
            Log.TraceEnd();
            return snapshotModel;
        }

        /// <summary>
        /// Updates IsSaved flag of a specific snapshot by its Snapshot id
        /// </summary>
        /// <param name="snapshotId">
        /// The snapshot Id.
        /// </param>
        /// <param name="value">
        /// The is saved value.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public Task<SnapshotModel> SaveDeviceSnapshot(int snapshotId, bool value)
        {
            Log.TraceBegin();
            // Loading through GetDeviceSnapshot throws NotFoundException for an unknown id before
            // anything is written.
            var data = this.GetDeviceSnapshot(snapshotId).ToData();
            data.IsSaved = value;

            // Only the IsSaved value changes here. LastUpdateTime is kept out of the update, so
            // saving or unsaving does not change the stored update time.
            this.SnapshotDataProvider.Update(data, IgnoreUpdateableColumnsExcept(SnapshotDataColumns.LastUpdateTime));
            var snapshotModel = this.GetDeviceSnapshot(snapshotId);
            Log.TraceEnd();
            // The work is done synchronously. The task is already complete when it is returned.
            return Task.FromResult(snapshotModel);
        }

        /// <summary>
        /// Deletes snapshots that are expired
        /// </summary>
        public void DeleteExpiredSnapshots()
        {
            Log.TraceBegin();
            // GetDeviceSnapshots is lazy, so the database rows are read while the loop deletes
            // them. The expiry check uses ExpiryIntervalHours from the configuration. For example,
            // with a value of 48, snapshots older than two days are removed.
            foreach (var snapshot in this.GetDeviceSnapshots().Where(s => s.IsExpired(this.SnapshotConfig.ExpiryIntervalHours)))
            {
                Log.InfoFormat("Deleting Snapshot {0}", snapshot);

                // Sections are deleted before the snapshot row that they refer to by SnapshotId.
                this.SnapshotSectionDataProvider.Delete(snapshot.SnapshotId);
                this.SnapshotDataProvider.Delete(snapshot.SnapshotId);
            }
            Log.TraceEnd();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the device details from MobiControl.
        /// </summary>
        /// <param name="mcPublicService">
        /// The MC Public service used to fetch device information.
        /// </param>
        /// <param name="deviceId">
        /// The device id to request data for.
        /// </param>
        /// <returns>
        /// The device details by section name.
        /// </returns>
        private static async Task<Dictionary<string, string>> GetDeviceDetailsAsync(
            IMcPublicService mcPublicService, 
            string deviceId)
        {
            var result = new Dictionary<string, string>();

            // All eight section requests start at once on the thread pool and run in parallel. The
            // dictionary keys become the DataKey values of the stored sections.
            var snapshotTasks = new Dictionary<string, Task<string>>
                                    {
                                        {
                                            "Profiles", 
                                            Task.Run(
                                                async () =>
                                                    await mcPublicService.GetDeviceProfiles(deviceId)) 
                                        }, 
                                        {
                                            "Rules", 
                                            Task.Run(async () => await mcPublicService.GetDeviceRules(deviceId))
                                        }, 
                                        {
                                            "Files", 
                                            Task.Run(async () => await mcPublicService.GetContentFiles(deviceId))
                                        }, 
                                        {
                                            "Applications", 
                                            Task.Run(
                                                async () =>
                                                    await mcPublicService.GetDeviceApplications(deviceId)) 
                                        }, 
                                        {
                                            "Configuration", 
                                            Task.Run(async () => await mcPublicService.GetDeviceConfigs(deviceId))
                                        }, 
                                        {
                                            "Certificates", 
                                            Task.Run(async () => await mcPublicService.GetDeviceCertificates(deviceId))
                                        }, 
                                        {
                                            "Notes", 
                                            Task.Run(async () => await mcPublicService.GetDeviceNotes(deviceId))
                                        }, 
                                        {
                                            "Quarantine", 
                                            Task.Run(async () => await mcPublicService.GetQuarantineFiles(deviceId))
                                        }
                                    };

            try
            {
                while (snapshotTasks.Count > 0)
                {
                    var finishedTask = await Task.WhenAny(snapshotTasks.Values);
                    // Find which section the finished task belongs to by comparing task
                    // references. Each section gets its own Task.Run, so exactly one entry matches
                    // and Single cannot fail.
                    var key = snapshotTasks.Single(pair => pair.Value == finishedTask).Key;

                    // Sections whose task faulted or was cancelled are left out of the result, so
                    // the returned dictionary can hold fewer than the eight sections. The snapshot
                    // is then stored with whatever sections did complete.
                    if (finishedTask.Status == TaskStatus.RanToCompletion)
                    {
                        // Awaiting here cannot block, because the task already ran to completion.
                        // It only unwraps the value.
                        var value = await finishedTask;
                        result.Add(key, value);
                    }

                    // Remove the task in every case, including faulted ones, so WhenAny is not
                    // handed the same finished task again. Without this the loop would never end.
                    snapshotTasks.Remove(key);
                }
            }
            catch (RestRequestException e)
            {
                Log.Error("Error reading device details from MobiControl.", e);
            }

            return result;
        }

        #endregion
    }
}
