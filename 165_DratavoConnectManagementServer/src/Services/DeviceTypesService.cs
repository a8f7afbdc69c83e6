/*
 * Acts as a service over device types, serving queries from an in-memory type cache and managing
 * device type definition packages (DTD zips) on disk and in a database. Query methods look types
 * up in the cache, keep only certified types or abstract types that still have active descendants,
 * and map results to views. Activation toggles spread to ancestors or descendants and are checked
 * against existing devices, rules and system deactivation before the cache is updated. A package
 * is extracted into per-session folders, parsed and diffed against the installed definitions, and
 * later installed by copying those folders into the program directories. The activeSession field
 * ties install and cancel together, and CleanUpDtdFolders removes every leftover session folder
 * after each install attempt.
 */
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Diagnostics;
using System.IO.Compression;
using System.Reflection;
using Asp.Versioning;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

using Serilog;

using Dratavo.Connect.Common;
using LocalSettings = Dratavo.Connect.Common.LocalSettings;
using Dratavo.Connect.Common.DeviceTypeDefinition;
using Dratavo.Connect.Common.Databases;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.Database.DeviceTypeDefinition;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Protocols;
using Dratavo.Connect.ManagementServer.Rules.Engine2;
using Dratavo.Connect.ManagementServer.Services.Canvases;
using Dratavo.Connect.ManagementServer.Services.CertifiedDevices;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ManagementServer.Services.DeviceViews;
using Dratavo.Connect.ManagementServer.Services.Macros;
using Dratavo.Connect.ManagementServer.Services.ProtocolDefinitions;
using Dratavo.Connect.ManagementServer.Services.SemanticEngine;
using Dratavo.Connect.ManagementServer.Services.Profiles;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;
using Dratavo.Connect.ManagementServer.Services.Rules;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.DeviceViews;
using Dratavo.Connect.ManagementServer.WebEntities.RuleEntities;
using Dratavo.Connect.SemanticEngine;

using ApiTypeId = Dratavo.Connect.ProtocolDefinitions.Parser.ApiTypeId;
using DataPointSemanticType = Dratavo.Connect.SemanticEngine.Parser.DataPointSemanticType;
using DeviceDefinition = Dratavo.Connect.ProtocolDefinitions.Parser.Device;
using ISemanticDataPoint = Dratavo.Connect.SemanticEngine.Models.Data.ISemanticEntityProperty;
using ISemanticModel = Dratavo.Connect.SemanticEngine.Models.ISemanticEntity;
using ISemanticOperation = Dratavo.Connect.SemanticEngine.Models.Operations.ISemanticOperation;
using SemanticEngineFactory = Dratavo.Connect.SemanticEngine.SemanticEngineFactory;
using TransactionDefinition = Dratavo.Connect.ProtocolDefinitions.Parser.Transaction;
using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;
using System.Data.Common;
using ProtocolDefinition = Dratavo.Connect.ManagementServer.Protocols.ProtocolDefinition;

namespace Dratavo.Connect.ManagementServer.Services
{
    /// <summary>
    /// Façade that the API layer calls; it holds no state of its own apart from the activeSession
    /// marker and hands almost all lookups to injected services.
    /// </summary>
    public class DeviceTypesService : IDeviceTypesService
    {
        /// <summary>
        /// Both the default query key and the default sort key. The switch statements compare
        /// lowercased input against it, so it has to stay lowercase.
        /// </summary>
        private const string DefaultSortProperty = "name";
        /// <summary>
        /// Session id of the install currently running, or null/empty when none is. It is an
        /// instance field with no locking, so it only blocks a second install or a cancel that
        /// reaches this same instance.
        /// </summary>
        private string activeSession;

        /// <summary>
        /// One static Serilog logger for the class, tagged with this type as its source context.
        /// </summary>
        private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Only stores the injected collaborators; no work is done until a method is called.
        /// </summary>
        public DeviceTypesService(IDeviceTypesDatabaseService deviceTypesDatabaseService,
            IDeviceTypesInMemoryService deviceTypesInMemoryService,
            IProtocolsDatabaseService protocolsDatabaseService,
            ISemanticEngineService semanticEngineService,
            ICertifiedDevicesService certifiedDevicesService,
            IProfileAndStateParserService profileAndStateParserService,
            IProtocolDefinitionService protocolDefinitionService,
            IMacrosService macrosService,
            IDeviceViewService deviceViewService,
            IDevicesDatabaseService devicesDatabaseService,
            ICanvasService canvasService,
            IRulesService2 rulesService2,
            IDtdDbContextFactory dtdDbContextFactory,
            IAuditLoggingService auditLoggingService)
        {
            DeviceTypesDatabaseService = deviceTypesDatabaseService;
            DeviceTypesInMemoryService = deviceTypesInMemoryService;
            ProtocolsDatabaseService = protocolsDatabaseService;
            SemanticEngineService = semanticEngineService;
            CertifiedDevicesService = certifiedDevicesService;
            ProfileAndStateParserService = profileAndStateParserService;
            ProtocolDefinitionService = protocolDefinitionService;
            MacrosService = macrosService;
            DeviceViewService = deviceViewService;
            DevicesDatabaseService = devicesDatabaseService;
            CanvasService = canvasService;
            RulesService2 = rulesService2;
            DtdDbContextFactory = dtdDbContextFactory;
            AuditLoggingService = auditLoggingService;
        }

        private ICanvasService CanvasService { get; }

        private IDeviceTypesDatabaseService DeviceTypesDatabaseService { get; }

        private IDeviceTypesInMemoryService DeviceTypesInMemoryService { get; }

        private IProtocolsDatabaseService ProtocolsDatabaseService { get; }

        private ISemanticEngineService SemanticEngineService { get; }

        private ICertifiedDevicesService CertifiedDevicesService { get; }

        private IProfileAndStateParserService ProfileAndStateParserService { get; }

        private IProtocolDefinitionService ProtocolDefinitionService { get; }

        private IMacrosService MacrosService { get; }

        private IDeviceViewService DeviceViewService { get; }

        private IDevicesDatabaseService DevicesDatabaseService { get; }

        private IRulesService2 RulesService2 { get; }
        
        private IDtdDbContextFactory DtdDbContextFactory { get; }
        
        private IAuditLoggingService AuditLoggingService { get; }

	    /// <summary>
	    /// Looks the type up first so that an unknown id gives a typed not-found error instead of
	    /// whatever GetDeviceTypeProfile does with a missing id.
	    /// </summary>
	    public ProfileRepresentationView GetDeviceProfile(int deviceTypeId)
        {
            // The false argument is passed the same way in every single-type lookup in this class.
            DeviceType deviceType = DeviceTypesInMemoryService.FindById(deviceTypeId, false);
            if (deviceType == null)
            {
                throw new EntityNotFoundException(ErrorCode.NotFoundDeviceType, deviceTypeId, $"Invalid device type id '{deviceTypeId}'");
            }

            return new ProfileRepresentationView(DeviceTypesInMemoryService.GetDeviceTypeProfile(deviceTypeId, false));
        }

        /// <summary>
        /// Returns cache results, keeping only types a user can act on: concrete types that are
        /// certified, plus abstract types that still have at least one active derived type.
        /// </summary>
        public PaginatedItems<DeviceTypeView> GetDeviceTypes(bool? isAbstract, string query, string sortProperty, bool sortAsc, int skip, int take)
        {
            PaginatedItems<DeviceType> deviceTypes = DeviceTypesInMemoryService.FindDeviceTypes(isAbstract, query, sortProperty, sortAsc, skip, take);
            IEnumerable<int> certifiedDeviceTypes = CertifiedDevicesService.GetCertifiedTypes();
            // Concrete types survive only if their id is in the certified set. Abstract types pass
            // this step unconditionally and are filtered by the next step.
            deviceTypes.Items = deviceTypes.Items.Where(x => x.IsAbstract || certifiedDeviceTypes.Contains(x.Id)).ToList();
            // The candidates are copied with ToList before removal because Items cannot be
            // modified while it is being enumerated. Example: abstract type 3 with no active
            // derived ids is dropped, while abstract type 4 with derived id 9 stays.
            deviceTypes.Items.Where(x => x.IsAbstract && !DeviceTypesInMemoryService.GetDerivedActiveTypeIds(x.Id).Any())
                .ToList().ForEach(x => deviceTypes.Items.Remove(x));
            var dtos = deviceTypes.Items.Select(x => new DeviceTypeView(x)).ToList();
            // TotalCount is reset to the number of items left after both filters. It no longer
            // holds the count that FindDeviceTypes reported.
            deviceTypes.TotalCount = dtos.Count();
            return new PaginatedItems<DeviceTypeView>
            {
                Items = dtos,
                TotalCount = deviceTypes.TotalCount
            };
        }

        /// <summary>
        /// A null or empty semantic type list short-circuits to an empty result without touching
        /// the cache.
        /// </summary>
        public IEnumerable<int> GetDeviceTypeIdsByPropertySemanticType(IReadOnlyCollection<SemanticType> semanticTypes, IReadOnlyCollection<int> deviceTypeRootFilter)
        {
            if (semanticTypes == null || semanticTypes.Count <= 0)
            {
                return Array.Empty<int>(); 
            }

            // The cache invokes the predicate per semantic entry. Each entry is first converted
            // with ProfilePropertyView.GetSemanticType so it can be compared with the requested
            // SemanticType values, and deviceTypeRootFilter is passed through unchanged.
            return DeviceTypesInMemoryService.FindDeviceTypeIdsByPropertySemanticTypes(st => semanticTypes.Contains(ProfilePropertyView.GetSemanticType(st)), deviceTypeRootFilter);
        }

        /// <summary>
        /// Expands an id to the concrete types it stands for. An unknown id is logged and gives an
        /// empty list rather than an exception.
        /// </summary>
        public IEnumerable<int> GetDerivedNonAbstractDeviceTypeIds(int deviceTypeId)
        {
            DeviceType deviceType = DeviceTypesInMemoryService.FindById(deviceTypeId, false);
            if (deviceType == null)
            {
                Log.Error("Invalid device type id: {DeviceTypeId}", deviceTypeId);
                return new List<int>();
            }

            // A concrete type stands only for itself. For example, id 12 when non-abstract returns
            // [12].
            if (!deviceType.IsAbstract)
                return new List<int> { deviceTypeId };

            // For an abstract type, the cache's derived-type lookup is called with true; only
            // those derived ids are returned and the abstract id itself is not included.
            return DeviceTypesInMemoryService.GetDerivedTypeIds(deviceTypeId, true);
        }

        /// <summary>
        /// A non-empty query is split into a key (which selects the filter) and a parameter (the
        /// text to filter by). An empty query falls back to filtering by name with an empty
        /// parameter.
        /// </summary>
        public PaginatedItems<DeviceTypeInfoView> GetNonAbstractDeviceTypeInfos(ApplicationDbContext context, string query, string sortProperty, bool sortAsc, int skip, int take)
        {
            string queryParameter;
            string queryKey;
            if (!string.IsNullOrEmpty(query))
            {
                (queryKey, queryParameter) = PaginationExtensions.ParseQueryParameter(query, ErrorCode.InvalidQueryParamter);
            }
            else
            {
                queryParameter = string.Empty;
                queryKey = DefaultSortProperty;
            }

            return FindDeviceTypes(context, queryKey, queryParameter, sortProperty, sortAsc, skip, take);
        }

        /// <summary>
        /// Builds a map from each distinct id to its profile properties. Any unknown id throws from
        /// the single-id overload and aborts the whole call.
        /// </summary>
        public Dictionary<int, IEnumerable<ProfilePropertyView>> GetDeviceTypeProperties(IEnumerable<int> deviceTypeIds)
        {
            if (deviceTypeIds == null)
            {
                throw new InvalidArgumentException(ErrorCode.NullInput, "deviceTypeIds");
            }

            // Distinct is required because Dictionary.Add throws on a duplicate key. Input [4, 4,
            // 7] gives a map with the keys 4 and 7.
            var listDeviceTypeIds = deviceTypeIds.Distinct();
            Dictionary<int, IEnumerable<ProfilePropertyView>> deviceTypeProperties = new Dictionary<int, IEnumerable<ProfilePropertyView>>();
            foreach (int deviceTypeId in listDeviceTypeIds)
            {
                // ToList materialises the lazy Select from the single-id overload, so the stored
                // value does not re-query the parser each time it is enumerated.
                var profileView = GetDeviceTypeProperties(deviceTypeId).ToList();
                deviceTypeProperties.Add(deviceTypeId, profileView);
            }

            return deviceTypeProperties;
        }

        /// <summary>
        /// Unknown ids throw, but a known type without a parsed profile yields an empty sequence.
        /// </summary>
        public IEnumerable<ProfilePropertyView> GetDeviceTypeProperties(int deviceTypeId)
        {
            var deviceType = DeviceTypesInMemoryService.FindById(deviceTypeId, false);
            if (deviceType == null)
            {
                throw new EntityNotFoundException(ErrorCode.NotFoundDeviceType, deviceTypeId, $"Invalid device type id '{deviceTypeId}'");
            }

            var profile = ProfileAndStateParserService.GetProfile(deviceType);
            if (profile == null)
            {
                return new List<ProfilePropertyView>();
            }
            // One view per value in the profile's Properties dictionary. The sequence is lazy, so
            // callers that need a snapshot have to materialise it.
            return profile.Properties.Values.Select(x => new ProfilePropertyView(x));
        }

        /// <summary>
        /// With an id, only that type is searched; without one, all ids come from
        /// GetAllDeviceTypeIds(true). Types that have no property with the requested semantic type
        /// are left out of the map, so an empty map means no match anywhere.
        /// </summary>
        public Dictionary<int, IEnumerable<ProfilePropertyView>> GetDeviceTypePropertiesBySemanticType(SemanticType semanticType, int? deviceTypeId)
        {
            IEnumerable<int> deviceTypeIds = null;
            if (deviceTypeId != null)
            {
                deviceTypeIds = new List<int> { deviceTypeId.Value };
            }
            else
            {
                deviceTypeIds = DeviceTypesInMemoryService.GetAllDeviceTypeIds(true);
            }

            Dictionary<int, IEnumerable<ProfilePropertyView>> deviceTypeProperties = new Dictionary<int, IEnumerable<ProfilePropertyView>>();
            foreach (var id in deviceTypeIds)
            {
                // The single-id overload throws for an id that is not in the cache, and that would
                // abort the whole loop.
                var listProfileView = GetDeviceTypeProperties(id).Where(p => p.SemanticType == semanticType).ToList();
                if (listProfileView.Any())
                {
                    deviceTypeProperties.Add(id, listProfileView);
                }
            }

            return deviceTypeProperties;
        }

        /// <summary>
        /// True only if every requested semantic type appears on at least one property. Intersect
        /// yields distinct matches. Example: requested [A, B], property types A, A, C → intersect
        /// {A}, count 1 ≠ 2 → false. An empty request gives 0 == 0 → true.
        /// </summary>
        public bool HasSemanticProperties(List<SemanticType> semanticTypes, int deviceTypeId)
        {
            return GetDeviceTypeProperties(deviceTypeId).Select(p => p.SemanticType).Intersect(semanticTypes).Count() == semanticTypes.Count;
        }

        /// <summary>
        /// True if at least one requested semantic type occurs among the type's properties. An
        /// empty request always gives false.
        /// </summary>
        public bool HasAnySemanticProperty(List<SemanticType> semanticTypes, int deviceTypeId)
        {
            return semanticTypes.Intersect(GetDeviceTypeProperties(deviceTypeId).Select(p => p.SemanticType)).Count() > 0;
        }

        /// <summary>
        /// Collects the properties of the given types, subtracts those that device views exclude,
        /// and lets MacrosService turn what remains into placeholder strings.
        /// </summary>
        public IEnumerable<string> GetDeviceTypeMacros(ApplicationDbContext context, IEnumerable<int> deviceTypeIds)
        {
            Dictionary<int, IEnumerable<ProfilePropertyView>> deviceTypeProperties = GetDeviceTypeProperties(deviceTypeIds);
            // The null-conditional operator means excludedItems is null when the view service
            // returns no dictionary. That null is passed on to MacrosService as is.
            var excludedItems = DeviceViewService.GetExcludedDeviceTypeProperties(context, deviceTypeIds)?.SelectMany(x => x.Value);
            return MacrosService.GetMacroPlaceholdersByDeviceTypeProperties(deviceTypeProperties, excludedItems);
        }
        
        /// <summary>
        /// Activates or deactivates types together with the types that depend on them. With
        /// forValidate set, all checks run but neither the cache nor the audit log is changed, and
        /// the result lists what would have been affected.
        /// </summary>
        public async ValueTask<IEnumerable<DeviceTypeView>> ActivateDeactivateDeviceTypes(ApplicationDbContext context, List<int> deviceTypeIds, bool toDeactivate, bool forValidate)
        {
            var deviceTypes = DeviceTypesInMemoryService.FindByIds(deviceTypeIds, false).ToList();
            // Every requested id must resolve in the cache. Otherwise the ids that could not be
            // found are listed, comma-separated, in the not-found error.
            if (deviceTypes.Count != deviceTypeIds.Count)
            {
                var nonExistingDeviceTypes = deviceTypeIds.Except(deviceTypes.Select(dt => dt.Id)).ToList();
                var idsAsString = string.Join(", ", nonExistingDeviceTypes);
                throw new EntityNotFoundException(ErrorCode.NotFoundDeviceType, idsAsString, "Invalid device type ids '" + idsAsString + "'");
            }
            
            // The set starts with the requested ids and grows to the full closure that has to
            // change along with them.
            var deviceTypeIdSet = deviceTypeIds.ToHashSet();
            if (toDeactivate)
            {
                // deactivating one will deactivate all derived ones
                foreach (int deviceTypeId in deviceTypeIds)
                    deviceTypeIdSet.UnionWith(DeviceTypesInMemoryService.GetDerivedTypeIds(deviceTypeId, false));
            }
            else
            {
                // activating one will activate parents
                foreach (int deviceTypeId in deviceTypeIds)
                {
                    // A type cannot be active under an inactive ancestor. Activating child 8 whose
                    // parent chain is 5 → 2 therefore yields the set {8, 5, 2}.
                    deviceTypeIdSet.UnionWith(DeviceTypesInMemoryService.GetParentTypeIds(deviceTypeId));
                }
            }
            
            // The closure is resolved again. This overload is called without the false argument
            // used in the first lookup.
            var deviceTypesToUpdate = DeviceTypesInMemoryService.FindByIds(deviceTypeIdSet).ToList();
            // An id that the hierarchy lookups return but the cache cannot resolve, or the
            // reverse, is reported as cache corruption rather than as bad input.
            if (!deviceTypeIdSet.SetEquals(deviceTypesToUpdate.Select(t => t.Id)))
            {
                // Picks one offending id for the message: an id missing from the resolved types
                // when there are no more of them than requested ids, otherwise an extra resolved
                // id.
                int notFoundId = deviceTypesToUpdate.Count <= deviceTypeIdSet.Count ? deviceTypeIdSet.Except(deviceTypesToUpdate.Select(t => t.Id)).First() : deviceTypesToUpdate.Select(t => t.Id).Except(deviceTypeIdSet).First();
                throw new CacheCorruptException(ErrorCode.DeviceTypeCacheCorruption, $"Invalid device type id '{notFoundId}'");
            }
            
            if (toDeactivate)
            {
                // Device existence is checked over the whole closure, so a device on any derived
                // type blocks deactivating its ancestor.
                if (DevicesDatabaseService.HasAnyDevicesForDeviceTypeIds(context, deviceTypeIdSet))
                {
                    Log.Error("Deactivating device type is failed. Devices exist belongs to the device types {DeviceTypeIdSet}", deviceTypeIdSet);
                    throw new InvalidStateException(ErrorCode.DeviceTypeHasExistingDevices);
                }

                // Rule usage is checked only for the ids the caller named, not for derived types
                // added to the closure. searchUpTypeHierarchy is turned off for this query.
                var query = new RuleQuery();
                query.AddTypeIds(deviceTypeIds.ToArray());
                query.searchUpTypeHierarchy = false;
                if ((await RulesService2.QueryRules(context, null, query)).Any())
                {
                    Log.Error("Deactivating device type failed. Device type is used in rules");
                    throw new InvalidStateException(ErrorCode.DeviceTypeExistsInRules);
                }
            }
            else
            {
                // A type that is deactivated while DeactivatedByUser is false cannot be
                // reactivated here. One such type anywhere in the closure, including an ancestor,
                // fails the whole request.
                if (deviceTypesToUpdate.Any(x => !x.DeactivatedByUser && x.Deactivated))
                {
                    Log.Error("Activating device type failed. Device type was deactivated by the system");
                    throw new InvalidStateException(ErrorCode.DeviceTypeDeactivatedBySystem);
                }
            }

            if (!forValidate)
            {
                // The cache update receives the full closure so that ancestors or descendants
                // change state together with the requested types.
                DeviceTypesInMemoryService.UpdateDeviceTypesDeactivated(context, deviceTypeIdSet, toDeactivate);
                if (toDeactivate)
                {
                    // Deactivation audits every type in the closure; activation below audits only
                    // the types that were requested.
                    AuditLoggingService.DeviceTypesActiveToggled(deviceTypesToUpdate, false);
                }
                else
                {
                    AuditLoggingService.DeviceTypesActiveToggled(deviceTypes, true);
                }
            }
            
            // Returned views reflect the DeviceType objects as resolved above and always cover the
            // whole closure, in both modes.
            return deviceTypesToUpdate.Select(x => new DeviceTypeView(x));
        }

        /// <summary>
        /// Compares HTTP post request file in zip format with the existing install DTD.
        /// </summary>
        /// <param name="request">http post request</param>
        /// <param name="sessionId">sessionId generated from UI and passed as a part of request</param>
        public async Task<List<TypesUpdateDiffView>> CompareDtdAsync(HttpRequest request, string sessionId)
        {
            // A missing request and a request that is not multipart form are rejected the same
            // way, before anything is written to disk.
            if (request == null || !request.HasFormContentType)
            {
                Log.Error("Received invalid upload request");
                throw new InvalidArgumentException(ErrorCode.InvalidUploadZipFile, "Request does not contain multipart/form-data");
            }
            // The session id becomes a folder name under the DTD zip directory, so it is checked
            // before extraction creates any paths from it.
            ValidateSessionId(sessionId);
            //sweep through the incoming files extract all the zip
            await ExtractFromDtdZipAsync(request, sessionId).ConfigureAwait(false);
            Log.Debug("Successfully extracted DTD Zip");
            // A fresh semantic engine is created for each comparison. Semantic models are loaded
            // into it first, so the protocol definitions parsed next are loaded against those
            // uploaded models rather than the installed ones.
            var semanticEngine = SemanticEngineFactory.CreateSemanticEngine();
            //validate and parse semantic models uploaded
            var uploadedSemanticList = ParseUploadedSemanticModels(semanticEngine, sessionId);
            //validate and parse protocol definitions uploaded
            var uploadedProtocolDefinitionList = ParseUploadedProtocolDefinitions(semanticEngine, sessionId);
            //validate and parse certified devices to read the uploaded certified device id's
            var uploadedCertifiedDevicesview = ParseUploadedCertifiedDeviceList(sessionId);
            //compare the files uploaded with the installed DTD
            return CompareUploadedDtdWithInstalledDtd(uploadedSemanticList, uploadedProtocolDefinitionList, uploadedCertifiedDevicesview);
        }

        /// <summary>
        /// Installs the Files of the sessionId to the allocated directories.
        /// </summary>
        /// <param name="sessionId">sessionId generated from UI and passed as a part of request</param>
        /// <param name="uploadToDb">flag that specify whether the DTD should be uploaded to the DB.</param>
        /// <exception cref="InvalidArgumentException">Raised when critical directory or file is not found.</exception>
        public async Task InstallDtdAsync(string sessionId, bool uploadToDb, DtdPackageDescriptor dtdPackageDescriptor = null)
        {
            // Only one install at a time is allowed per instance. A second call with a different
            // session is rejected while activeSession is set.
            if (!string.IsNullOrEmpty(activeSession))
            {
                Log.Error("Install session is in progress");
                throw new InvalidArgumentException(ErrorCode.SessionIsInprogress, "Session is in progress");
            }

            ValidateSessionId(sessionId);

            // Set before the try block, so the finally clause always clears it, whether the
            // install succeeds or fails.
            activeSession = sessionId;

            // Session root under the DTD zip directory. The per-kind subfolders inside it come
            // from GetDeviceTypeDefinitionFolderDictionary.
            string extractedFolder = Path.Combine(LocalSettings.Paths.GetPathDtdZipDirectory(), sessionId);
            try
            {
                if (!Directory.Exists(extractedFolder))
                {
                    Log.Error("Session folder to install DTD does not exist: {SessionFolderName}", extractedFolder);
                    throw new InvalidArgumentException(ErrorCode.FolderNotFound, "Session folder to install DTD does not exist");
                }

                // The whole package is validated before any file is copied, so a package that
                // fails validation leaves the installed definitions untouched.
                await ValidateDeviceDefinitionFilesAsync(sessionId).ConfigureAwait(false);

                // Each entry maps a session source folder to its install target plus the mandatory
                // and delete-supported flags. All folders are copied concurrently.
                Dictionary<string, (string, bool, bool)> deviceTypeDefinitionFolderDictionary = GetDeviceTypeDefinitionFolderDictionary(sessionId);
                var taskList = new List<Task>();
                foreach (KeyValuePair<string, (string, bool, bool)> item in deviceTypeDefinitionFolderDictionary)
                {
                    taskList.Add(CopyFoldersAsync(item.Key, item.Value.Item1, item.Value.Item2, item.Value.Item3, "*.*"));
                }

                await Task.WhenAll(taskList).ConfigureAwait(false);

                // descriptor has to be last file to copy
                dtdPackageDescriptor ??= await DtdPackageDescriptorStore.CreateForSessionId(sessionId).GetDescriptorAsync().ConfigureAwait(false);
                // Written after all folders are copied, so the saved descriptor only reports a
                // package whose files are already in place.
                await new DtdPackageDescriptorStore().SaveDescriptorAsync(dtdPackageDescriptor).ConfigureAwait(false);

                if (uploadToDb)
                {
                    // A failed upload is logged inside UploadInstalledDtdToDtdDbAsync and does not
                    // fail the install.
                    await UploadInstalledDtdToDtdDbAsync().ConfigureAwait(false);
                }
                
                AuditLoggingService.DeviceTypeDefinitionImported();
                
            }
            finally
            {
                // Cleared before cleanup. DeleteExistingSessionIdDirectory skips paths containing
                // the active session id, so clearing it first lets this session's own folder be
                // removed along with any other leftovers.
                activeSession = string.Empty;
                
                // Clean up any files left w/o install job
                CleanUpDtdFolders();
            }
        }

        /// <summary>
        /// Cancels the upload process by releasing the lock, deletes the extracted files for the session.
        /// </summary>
        /// <param name="sessionId">SessionId of the install request to be cancelled.</param>
        /// <exception cref="InvalidArgumentException">Raised when session folder is not present during cancel installation.</exception>
        public void CancelInstallDtd(string sessionId)
        {
            //if the current upload request is cancelled then don't delete the session, the session will
            //be deleted when the install job of the cancelled request arrives
            if (!string.IsNullOrEmpty(activeSession) && activeSession == sessionId)
            {
                Log.Error("Install {SessionId} session is in progress", sessionId);
                throw new InvalidArgumentException(ErrorCode.SessionIsInprogress, "Session is in progress");
            }
            ValidateSessionId(sessionId);
            // Resolved with GetPathDtdExtract, a different path helper from the one
            // InstallDtdAsync uses to build its session folder.
            string sessionFolder = LocalSettings.Paths.GetPathDtdExtract(sessionId);
            if (!Directory.Exists(sessionFolder))
            {
                // Resets the install marker before reporting the missing folder.
                activeSession = string.Empty;
                Log.Error("Session folder to install DTD does not exist");
                throw new InvalidArgumentException(ErrorCode.FolderNotFound, "Session folder to install DTD does not exist");
            }

            //delete the extracted session
            DeleteExistingSessionIdDirectory(sessionFolder);
        }

        /// <summary>
        /// Compares the ImportAt time of the installed descriptor with the packages in the DTD
        /// database. If the database reports a newer package, it downloads it under a new GUID
        /// session and installs it.
        /// </summary>
        public async Task CheckAndDownloadNewDtdFromDtdDbAsync()
        {
            var descriptor = await new DtdPackageDescriptorStore().GetDescriptorAsync().ConfigureAwait(false);
            DateTimeOffset currentInstalledDtd = descriptor.ImportAt;
            Log.Information("Current installed DTD imported at {InstalledDtdImportTime}", currentInstalledDtd);
            
            using var context = DtdDbContextFactory.CreateNewDtdDbContext();
            // The database service decides what counts as newer, using the installed ImportAt time
            // as the reference.
            if (await DeviceTypesDatabaseService.CheckNewDtdPackageAvailableInDbAsync(context, currentInstalledDtd).ConfigureAwait(false))
            {
                Log.Information("Current installed DTD not is the latest");
                // A new GUID string serves as the session id, and ValidateSessionId accepts it.
                string sessionId = Guid.NewGuid().ToString();
                Log.Debug("UUID for the DTD download {SessionId}", sessionId);
                var dtdDescriptorFromDb = await DownloadLatestDtdZipFromDbAsync(context, sessionId).ConfigureAwait(false);
                
                // uploadToDb is false because the package came from the database. The descriptor
                // from the database is passed in, so the installed descriptor keeps the database's
                // ImportAt time, and the next check compares against that same time.
                await InstallDtdAsync(sessionId, false, dtdDescriptorFromDb).ConfigureAwait(false);
                Log.Information("DTD from DB is installed ({DateTimeOffset}, Version {Version})", 
                    dtdDescriptorFromDb.ImportAt, dtdDescriptorFromDb.Version);
                return;
            }

            Log.Information("Current installed DTD is the latest");
        }
        
        /// <summary>
        /// Reads the size statistics of the DtdPackages table over the DTD connection string.
        /// </summary>
        public async ValueTask<DBTableStats> GetTableStats() =>
            await SQLHelper.GetTableSizeGbAsync(MSParameterInfo.SqlConnectionStringDtd.connectionStringUseable, "DtdPackages");

        #region Private Methods

        /// <summary>
        /// Keeps the session id a single folder-name segment, so combining it with the DTD
        /// directory always gives a direct child. Empty, "." and "..", invalid file-name characters
        /// and directory or volume separators are all rejected; for example "a/b" fails.
        /// </summary>
        private static void ValidateSessionId(string sessionId)
        {
            if (string.IsNullOrEmpty(sessionId)
                || sessionId == "." || sessionId == ".."
                || sessionId.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0
                || sessionId.IndexOfAny(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar, Path.VolumeSeparatorChar }) >= 0)
            {
                Log.Error("Invalid DTD session id");
                throw new InvalidArgumentException(ErrorCode.InvalidParameter, nameof(sessionId));
            }
        }
        
        /// <summary>
        /// Zips the installed connect-service program folder into a temporary folder and replaces
        /// the latest package in the DTD database with it, stamped with the installed descriptor's
        /// ImportAt time and Version.
        /// </summary>
        private async Task UploadInstalledDtdToDtdDbAsync()
        {
            string tempFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

            try
            {
                // The temporary folder path is unique (a GUID without dashes) and does not exist
                // until CreateDtdZip creates it there.
                string zipPath = DtdPackageUtilities.CreateDtdZip(LocalSettings.Paths.GetProgramFilePathConnectService(), tempFolder, "DTD.zip"); 

                // The whole zip is read into memory, because ReplaceLatestDtdZipInDbAsync takes it
                // as a byte array.
                byte[] bytes = File.ReadAllBytes(zipPath);

                using var context = DtdDbContextFactory.CreateNewDtdDbContext();
                var dtdPackageDescriptor = await new DtdPackageDescriptorStore().GetDescriptorAsync().ConfigureAwait(false);
                Log.Information("Start uploading DTD Version={DescriptorVersion}, {BytesLength} bytes to db...",
dtdPackageDescriptor.Version, bytes.Length);
                
                var sw = Stopwatch.StartNew();
                await DeviceTypesDatabaseService.ReplaceLatestDtdZipInDbAsync(
                        context, 
                        bytes, 
                        dtdPackageDescriptor.ImportAt,
                        dtdPackageDescriptor.Version)
                    .ConfigureAwait(false);
                Log.Information("Finished uploading DTD in {SwElapsedMilliseconds}ms", sw.ElapsedMilliseconds);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Fail to upload DTD to db");
            }
            finally
            {
                if (Directory.Exists(tempFolder))
                {
                    // Delete failures are only logged as warnings; the temporary folder is then
                    // left behind.
                    try
                    {
                        Directory.Delete(tempFolder, true);
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex, "Fail to delete temp folder: {TempFolder}", tempFolder);
                    }
                }
            }
        }
        
        /// <summary>
        /// Copies an uploaded stream into a file in the DTD zip directory, named by fileName. Any
        /// I/O error is logged and rethrown as CopyZipFileFailed.
        /// </summary>
        private async Task WriteFileFromMultipartStream(Stream sourceStream, string fileName)
        {
            try
            {
                using FileStream destinationStream = File.Create(LocalSettings.Paths.GetPathDtdZipFile(fileName));
                await sourceStream.CopyToAsync(destinationStream);
            }
            catch (Exception ex)
            {
                Log.Error("Could not copy the zip file due to {EMessage}", ex.Message);
                throw new FailedOperationException(ErrorCode.CopyZipFileFailed);
            }
        }

        /// <summary>
        /// Ensures the zip directory exists, loads the latest package from the database, unpacks it
        /// into the session's folders and returns a descriptor with the package's own import time
        /// and version.
        /// </summary>
        private async Task<DtdPackageDescriptor> DownloadLatestDtdZipFromDbAsync(
            DtdDbContext context,
            string sessionId)
        {
            CreatePathDtdZipDirectory();

            // download from db
            Log.Information("Downloading latest DTD from DTD DB...");
            var sw = Stopwatch.StartNew();
            // The package is read synchronously. package.ZipFile holds the whole archive in
            // memory, and the MemoryStream below wraps it.
            var package = DeviceTypesDatabaseService.GetLatestDtdZip(context);
            sw.Stop();
            Log.Information("Finished downloaded DTD from DB in {SwElapsedMilliseconds}ms", sw.ElapsedMilliseconds);

            // extract to session folder
            sw = Stopwatch.StartNew();
            using var stream = new MemoryStream(package.ZipFile);
            var fileMissingException = new FailedOperationException(ErrorCode.ExtractZipFolderFailed);
            var semanticModelException = new InvalidArgumentException(ErrorCode.ZipFileWithoutSemanticModels, "Uploaded zip file does not contain semantic models");
            var protocolDefinitionException = new InvalidArgumentException(ErrorCode.ZipFileWithoutProtocolDefinition, "Uploaded zip file does not contain protocol definitions");
            
            // The service's own extraction throws these same errors for a missing folder.
            await ExtractFromDtdZipAsync(stream, sessionId)
                .ConfigureAwait(false);
            sw.Stop();
            Log.Information("Finished extracting DTD in {SwElapsedMilliseconds}ms", sw.ElapsedMilliseconds);

            return new DtdPackageDescriptor
            {
                ImportAt = package.ImportAt, // keep the original time
                Version = package.Version,
            };
        }

        /// <summary>
        /// Handles each uploaded form file in turn. Every file must carry a .zip extension
        /// (case-insensitive) and a content type containing "zip". Each file is unpacked into the
        /// same session folders and writes its own session descriptor, so with several files the
        /// later ones overwrite earlier files and the descriptor.
        /// </summary>
        private async Task ExtractFromDtdZipAsync(HttpRequest request, string sessionId)
        {
            CreatePathDtdZipDirectory();
            foreach (IFormFile file in request.Form.Files)
            {
                string fileName = file.FileName;
                // The last dot marks the extension. "pkg.v2.ZIP" gives "ZIP", which becomes "zip"
                // after lowercasing and passes; "pkg" has no dot and is rejected.
                int index = fileName.LastIndexOf(".", StringComparison.Ordinal);
                if (index == -1)
                {
                    Log.Error("Uploaded file does not contain an extension");
                    throw new InvalidArgumentException(ErrorCode.InvalidUploadZipFile, "Uploaded file does not contain an extension");
                }

                if (!fileName.Substring(index + 1, fileName.Length - index - 1).ToLower().Equals("zip") || !file.ContentType.Contains("zip"))
                {
                    Log.Error("Uploaded file is not a valid zip file");
                    throw new InvalidArgumentException(ErrorCode.InvalidUploadZipFile, "Uploaded file is not a valid zip file");
                }

                using Stream source = file.OpenReadStream();
                var fileMissingException = new FailedOperationException(ErrorCode.ExtractZipFolderFailed);
                var semanticModelException = new InvalidArgumentException(ErrorCode.ZipFileWithoutSemanticModels, "Uploaded zip file does not contain semantic models");
                var protocolDefinitionException = new InvalidArgumentException(ErrorCode.ZipFileWithoutProtocolDefinition, "Uploaded zip file does not contain protocol definitions");
                // Extracting the Zip Files for the List of Sub Folders
                await ExtractFromDtdZipAsync(source, sessionId).ConfigureAwait(false);
                // The version is read from the uploaded file name, while ImportAt is set to the
                // current UTC time of extraction.
                string extractedVersion = DtdPackageUtilities.GetVersionFromFileName(fileName);
                Log.Information("Extracted dtd version is {DtdVersion}", extractedVersion);
                var extractedDescriptor = new DtdPackageDescriptor
                {
                    ImportAt = DateTimeOffset.UtcNow,
                    Version = extractedVersion
                };
                // Saved into the session folder. InstallDtdAsync loads this descriptor when the
                // caller passes none.
                await DtdPackageDescriptorStore.CreateForSessionId(sessionId).SaveDescriptorAsync(extractedDescriptor).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The archive is opened read-only with leaveOpen true, so disposing it does not close the
        /// caller's stream; the caller's using statement does that. Every known definition folder
        /// is extracted in turn.
        /// </summary>
        private async Task ExtractFromDtdZipAsync(Stream stream, string sessionId)
        {
            using var archive = new ZipArchive(stream, ZipArchiveMode.Read, true);
            foreach (string folder in GetDeviceTypeDefinitionFolderDictionary(sessionId).Keys)
            {
                await ExtractSubFolderFromZipAsync(archive, folder, sessionId).ConfigureAwait(false);
            }
            Log.Debug("DTD Zip file extracted and all sub folders created");
        }
        
        

        /// <summary>
        /// Deletes a session folder recursively unless its path contains the active session id.
        /// With skipThrowException set, failures are only logged; otherwise they are rethrown as
        /// ExistingDTDFolderDeletionFailure.
        /// </summary>
        private void DeleteExistingSessionIdDirectory(string path, bool skipThrowException = false)
        {
            Log.Debug("Start deleting exiting folder : {Path}", path);

            // Uses a substring match, so any path that contains the active id is skipped, not only
            // that session's own folder.
            if (!string.IsNullOrEmpty(activeSession) && path.Contains(activeSession))
            {
                // Dont delete the current sessions temp folder as it is locked and being used
                return;
            }

            try
            {
                if (Directory.Exists(path))
                {
                    //clean up existing folder
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    Log.Debug("Successfully delete existing session id folder : {Path}", path);
                    Directory.Delete(path, true);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Could not delete the existing session id folder {Path} due to exception", path);

                if (!skipThrowException)
                {
                    throw new FailedOperationException(ErrorCode.ExistingDTDFolderDeletionFailure);
                }
            }
        }

        /// <summary>
        /// Attempts to delete every folder directly under the DTD zip directory in best-effort
        /// mode. Errors are logged and the loop continues, and the active session's folder is
        /// skipped.
        /// </summary>
        private void CleanUpDtdFolders()
        {
            string[] folders = Directory.GetDirectories(LocalSettings.Paths.GetPathDtdZipDirectory());
            foreach (string folder in folders)
            {
                DeleteExistingSessionIdDirectory(folder, skipThrowException: true);
            }
        }

        /// <summary>
        /// Creates the DTD zip root if needed. Any failure becomes
        /// DeviceTypeDefinitionsDirectoryCreationFailed, so callers never see a raw I/O exception.
        /// </summary>
        private void CreatePathDtdZipDirectory()
        {
            try
            {
                if (!Directory.Exists(LocalSettings.Paths.GetPathDtdZipDirectory()))
                {
                    Log.Debug("DeviceTypeDefinitions not present and has to be created");
                    Directory.CreateDirectory(LocalSettings.Paths.GetPathDtdZipDirectory());
                }
            }
            catch (Exception ex)
            {
                Log.Error("Could not create path for DeviceTypeDefinitions due to {EMessage}", ex.Message);
                throw new FailedOperationException(ErrorCode.DeviceTypeDefinitionsDirectoryCreationFailed);
            }
        }

        /// <summary>
        /// Copies the archive entries that belong to one definition folder into targetFolder,
        /// keeping their relative subpaths. The folder is matched by its name anywhere in an
        /// entry's path.
        /// </summary>
        private async Task ExtractSubFolderFromZipAsync(ZipArchive archive, string targetFolder, string sessionId)
        {
            string folderName = new DirectoryInfo(targetFolder).Name;
            
            // Created before extraction, so the folder exists even when the archive has no
            // matching entries. CopyFoldersAsync later treats an existing empty folder as present.
            Directory.CreateDirectory(targetFolder);
            // Name containing a dot selects file entries; directory entries have an empty Name.
            // FullName.Contains also matches the folder name inside a longer path segment.
            var archiveEntriesWithDefinitions = archive.Entries.Where(x => x.FullName.Contains(folderName) && x.Name.Contains("."));
            try
            {
                foreach (var entry in archiveEntriesWithDefinitions)
                {
                    using Stream source = entry.Open();
                    // The relative path starts after the last occurrence of the folder name plus
                    // one separator. For "pkg/Translations/de/a.json" and folder "Translations":
                    // last index 4, + 12 + 1 = 17, giving "de/a.json".
                    var fileInfo = new FileInfo(Path.Combine(
                        targetFolder,
                        entry.FullName.Substring(folderName.Length + 1 + entry.FullName.LastIndexOf(folderName, StringComparison.Ordinal))
                    ));
                    if (fileInfo.Directory != null && fileInfo.Directory.Exists == false)
                    {
                        Directory.CreateDirectory(fileInfo.Directory.FullName);
                    }
                    using FileStream destination = fileInfo.Create();
                    await source.CopyToAsync(destination);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Could not extract the zip folder due to {ExMessage}", ex.Message);
                throw new FailedOperationException(ErrorCode.ExtractZipFolderFailed);
            }
            // Checks the result recursively. Only semantic models and protocol definitions are
            // required; any other folder that ends up empty is only logged as an error and
            // extraction goes on.
            var intermediateFiles = Directory.GetFiles(targetFolder, "*.*", SearchOption.AllDirectories);
            if (intermediateFiles.Length != 0)
            {
                Log.Debug("Successfully extracted {FolderName}", folderName);
                return;
            }

            {
                Log.Error("Zip file does not contain {FolderName}", folderName);
                string protocolDefPath = LocalSettings.Paths.GetPathProtocolDefinition(sessionId);
                string semanticModelPath = LocalSettings.Paths.GetPathSemanticModels(sessionId);
                // Tells which mandatory folder is empty by comparing targetFolder with the session
                // paths, so that the matching error code is thrown.
                if (targetFolder.Contains(semanticModelPath))
                {
                    throw new InvalidArgumentException(ErrorCode.ZipFileWithoutSemanticModels, "Uploaded zip file does not contain semantic models");
                }

                if (targetFolder.Contains(protocolDefPath))
                {
                    throw new InvalidArgumentException(ErrorCode.ZipFileWithoutProtocolDefinition, "Uploaded zip file does not contain protocol definitions");
                }
            }

        }

        /// <summary>
        /// Runs the same validation as CompareDtdAsync on the extracted session folders, without
        /// building a diff. Models are loaded before protocol definitions because both share one
        /// engine.
        /// </summary>
        private async Task ValidateDeviceDefinitionFilesAsync(string sessionId)
        {
            var semanticEngine = SemanticEngineFactory.CreateSemanticEngine();
            //validate and parse semantic models uploaded
            ValidateSemanticModels(semanticEngine, sessionId);
            //validate and parse protocol definitions uploaded
            ValidateProtocolDefinitions(semanticEngine, sessionId);
            //validate Canvas JSON
            await ValidateCanvasFilesAsync(sessionId).ConfigureAwait(false);
        }

        /// <summary>
        /// Maps each session source folder to (install target, mandatory, delete-supported). Every
        /// folder except canvases is mandatory, and only canvases remove target files that the
        /// package lacks. The certified devices target is the folder that holds the configured
        /// certified devices file.
        /// </summary>
        private Dictionary<string, (string, bool, bool)> GetDeviceTypeDefinitionFolderDictionary(string sessionId)
        {
            return new Dictionary<string, (string, bool, bool)>
            {
                {LocalSettings.Paths.GetPathProtocolDefinition(sessionId), (MSParameterInfo.ProtocolBaseDir, true, false)},
                {LocalSettings.Paths.GetPathSemanticModels(sessionId), (MSParameterInfo.SemanticModelBaseDir, true, false) },
                {LocalSettings.Paths.GetPathCertifiedDevices(sessionId), (new FileInfo(MSParameterInfo.CertifiedDevicesFile).DirectoryName, true, false) },
                {LocalSettings.Paths.GetPathDeviceImages(sessionId), (MSParameterInfo.DeviceImagesDir, true, false) },
                {LocalSettings.Paths.GetPathDeviceViews(sessionId), (MSParameterInfo.DeviceViewsBaseDir, true, false) },
                {LocalSettings.Paths.GetPathPropertyRendererDefinitions(sessionId), (MSParameterInfo.PropertyRendererDefinitionsBaseDir, true, false) },
                {LocalSettings.Paths.GetPathTranslations(sessionId), (MSParameterInfo.TranslationsBaseDir, true, false) },
                {LocalSettings.Paths.GetPathConverters(sessionId), (MSParameterInfo.SemanticConvertersBaseDir, true, false) },
                {LocalSettings.Paths.GetPathInterpreters(sessionId), (MSParameterInfo.SemanticInterpretersBaseDir, true, false) },
                {LocalSettings.Paths.GetPathCanvases(sessionId), (MSParameterInfo.CanvasesBaseDir, false, true)},
            };
        }

        /// <summary>
        /// Recursively copies sourceDir into targetDir, overwriting files with the same name. A
        /// missing mandatory source throws, while a missing optional source is skipped. The
        /// extension argument is passed down the recursion unchanged.
        /// </summary>
        private async Task CopyFoldersAsync(string sourceDir, string targetDir, bool isMandatory, bool isDeleteSupported, string extension)
        {
            // Non-short-circuit AND; both operands are side-effect free, so the result equals &&.
            if (!Directory.Exists(sourceDir) & isMandatory)
            {
                Log.Error("Can not find {SourceDir} folder", sourceDir);
                throw new InvalidArgumentException(ErrorCode.FolderNotFound, sourceDir + " folder not found");
            }

            if (!Directory.Exists(sourceDir))
                return;

            var sourceDirectoryInfo = new DirectoryInfo(sourceDir);
            var targetDirectoryInfo = new DirectoryInfo(targetDir);
            if (!Directory.Exists(targetDir))
                Directory.CreateDirectory(targetDir);

            // Only file names directly in this level are compared. Files in the target that the
            // source lacks are deleted, but extra subdirectories in the target are not removed.
            if (isDeleteSupported)
            {
                // delete additional files
                IEnumerable<FileInfo> targetFiles = targetDirectoryInfo.EnumerateFiles();
                IEnumerable<FileInfo> sourceFiles = sourceDirectoryInfo.EnumerateFiles();

                var diffFiles = targetFiles.Select(x => x.Name)
                    .Except(sourceFiles.Select(x => x.Name)).ToList();
                foreach (string fileToBeDeleted in diffFiles)
                {
                    Log.Information("Files deleted as part of DTD installation {FileToBeDeleted}", fileToBeDeleted);
                    File.Delete(Path.Combine(targetDir, fileToBeDeleted));
                }
            }

            // Copy all the files of the current dir to the destinationDir
            foreach (FileInfo item in sourceDirectoryInfo.EnumerateFiles())
            {
                try
                {
                    // The source is opened read-only with read sharing. File.Create truncates any
                    // existing target file before the copy.
                    using var source = File.Open(item.FullName, FileMode.Open, FileAccess.Read, FileShare.Read);
                    using FileStream destination = File.Create(Path.Combine(targetDir, item.Name));
                    Log.Information("{FileFullName} copied to {Combine} as part of DTD installation", item.FullName, Path.Combine(targetDir, item.Name));
                    await source.CopyToAsync(destination);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "File operation error during the installation of DTD");
                    throw new FailedOperationException(ErrorCode.FailedFileOperation, "File operation error during the installation of DTD");
                }
            }

            // Copy all directories of the current folder to the target folder
            IEnumerable<DirectoryInfo> directories = sourceDirectoryInfo.GetDirectories();
            foreach (DirectoryInfo subDir in directories)
            {
                string destination = Path.Combine(targetDir, subDir.Name);
                // Subfolders are always treated as mandatory (they exist, since they were just
                // enumerated), and the delete flag is passed down, so canvas pruning also applies
                // to nested folders.
                await CopyFoldersAsync(subDir.FullName, destination, true, isDeleteSupported, extension);
            }
        }
        
        /// <summary>
        /// A missing canvas folder only logs a warning. The predefined-canvas loader still runs on
        /// the path, and only a null result makes the package invalid.
        /// </summary>
        private async Task ValidateCanvasFilesAsync(string sessionId)
        {
            string sourceDir = LocalSettings.Paths.GetPathCanvases(sessionId);
            if (!Directory.Exists(sourceDir))
            {
                Log.Warning("Canvas directory does not exists. Skipping the check for canvas");
            }
            
            // In case canvas by design is not part of DTD, make sure empty Canvas directory is accepted
            var canvasesObj = await CanvasService.GetPredefinedCanvasObjectFileAsync(sourceDir).ConfigureAwait(false);
            if (canvasesObj == null)
            {
                throw new InvalidArgumentException(ErrorCode.InvalidCanvasJson, "Invalid Canvas json");
            }
        }

        /// <summary>
        /// Loads every semantic model file of the configured extension, searching subfolders, with
        /// the session's converters and interpreters, into the given engine. A missing models
        /// folder or a failed load stops validation.
        /// </summary>
        private void ValidateSemanticModels(ISemanticEngine semanticEngine, string sessionId)
        {
            string modelsPath = LocalSettings.Paths.GetPathSemanticModels(sessionId);
            string convertersPath = LocalSettings.Paths.GetPathConverters(sessionId);
            string interpretersPath = LocalSettings.Paths.GetPathInterpreters(sessionId);

            if (!Directory.Exists(modelsPath))
            {
                Log.Error("Semantic model directory does not exists");
                throw new InvalidArgumentException(ErrorCode.InvalidSemanticModels, "Semantic model directory does not exists");
            }

            if (!SemanticEngineService.LoadSemanticModelsFromXmlPath(modelsPath, convertersPath, interpretersPath, MSParameterInfo.SemanticModelFileExtension, SearchOption.AllDirectories, semanticEngine))
            {
                Log.Error("Invalid Semantic Models");
                throw new InvalidArgumentException(ErrorCode.InvalidSemanticModels, "Invalid Semantic Models");
            }
        }

        /// <summary>
        /// Validates first, then reads the entities back from the engine, so the list holds exactly
        /// the models loaded from this session.
        /// </summary>
        private List<ISemanticModel> ParseUploadedSemanticModels(ISemanticEngine semanticEngine, string sessionId)
        {
            ValidateSemanticModels(semanticEngine, sessionId);
            var uploadedSemanticList = SemanticEngineService.GetSemanticEntities(semanticEngine).ToList();
            Log.Debug("Semantic Models parsed successfully");
            return uploadedSemanticList;
        }

        /// <summary>
        /// Loads all *.def files below the session's protocol definition folder against the given
        /// engine. That engine must already hold the uploaded semantic models.
        /// </summary>
        private void ValidateProtocolDefinitions(ISemanticEngine semanticEngine, string sessionId)
        {
            string pdPath = LocalSettings.Paths.GetPathProtocolDefinition(sessionId);
            if (!Directory.Exists(pdPath))
            {
                Log.Error("Protocol definition directory does not exists");
                throw new InvalidArgumentException(ErrorCode.InvalidProtocolDefinition, "Protocol definition directory does not exists");
            }

            if (!ProtocolDefinitionService.LoadProtocolDefinitionFromFile(pdPath, "*.def", SearchOption.AllDirectories, semanticEngine))
            {
                Log.Error("Invalid Protocol Definitions");
                throw new InvalidArgumentException(ErrorCode.InvalidProtocolDefinition, "Invalid Protocol Definitions");
            }
        }

        /// <summary>
        /// GetProtocolDeviceList(true) is read right after loading, as the uploaded set.
        /// CompareUploadedDtdWithInstalledDtd reads the installed set with false.
        /// </summary>
        private List<DeviceDefinition> ParseUploadedProtocolDefinitions(ISemanticEngine semanticEngine, string sessionId)
        {
            ValidateProtocolDefinitions(semanticEngine, sessionId);
            var uploadedProtocolDefinitionList = ProtocolDefinitionService.GetProtocolDeviceList(true);
            Log.Debug("Protocol Definitions parsed successfully");
            return uploadedProtocolDefinitionList;
        }

        /// <summary>
        /// The uploaded certified devices file keeps the same file name as the installed one, taken
        /// from the configured path, but sits in the session's certified devices folder.
        /// </summary>
        private WebEntities.CertifiedDevices ParseUploadedCertifiedDeviceList(string sessionId)
        {
            string uploadedCertifiedDevicesFilePath = LocalSettings.Paths.GetPathCertifiedDevices(sessionId);
            if (!Directory.Exists(uploadedCertifiedDevicesFilePath))
            {
                Log.Error("Certified Devices directory does not exist");
                throw new InvalidArgumentException(ErrorCode.FolderNotFound, "Certified Devices directory does not exists");
            }

            string filePath = Path.Combine(uploadedCertifiedDevicesFilePath, new FileInfo(MSParameterInfo.CertifiedDevicesFile).Name);
            return CertifiedDevicesService.LoadCertifiedDevicesFromFile(filePath);
        }

        /// <summary>
        /// Builds the diff shown before an install. Semantic ids are reported as New or Deleted,
        /// shared ids as Updated when anything differs, then protocol and certified device changes
        /// are appended. An id can show up in several sections.
        /// </summary>
        private List<TypesUpdateDiffView> CompareUploadedDtdWithInstalledDtd(List<ISemanticModel> uploadedSemanticList, List<DeviceDefinition> uploadedProtocolList,
            WebEntities.CertifiedDevices uploadedCertifiedDevices)
        {
            List<TypesUpdateDiffView> typesUpdateResult = new();
            //Get the Device Type and IDs from the current device type definitions.
            var installedSemanticList = SemanticEngineService.GetSemanticEntities(null).ToList();
            var installedProtocolList = ProtocolDefinitionService.GetProtocolDeviceList(false);
            List<string> installedSemanticIdList = installedSemanticList.Select(x => x.Id).ToList();
            List<string> uploadedSemanticIdList = uploadedSemanticList.Select(x => x.Id).ToList();

            //compare the device types in both the semantic models
            IEnumerable<string> diffDeviceIdInstalled = installedSemanticIdList.Except(uploadedSemanticIdList);
            IEnumerable<string> diffDeviceIdUploaded = uploadedSemanticIdList.Except(installedSemanticIdList);
            typesUpdateResult.AddRange(CompareDeviceIdsInSemanticModel(diffDeviceIdInstalled, diffDeviceIdUploaded, installedSemanticList, uploadedSemanticList));

            //Get the matching semanticId to compare properties, actions
            IEnumerable<string> commonSemanticIdList = installedSemanticIdList.Intersect(uploadedSemanticIdList);
            // For each id on both sides, the comparisons below are computed from the two Find
            // results. Each Compare* helper returns true when it finds a difference.
            foreach (var commonSemanticId in commonSemanticIdList)
            {
                string diffDeviceName = uploadedSemanticList.Find(x => x.Id == commonSemanticId).Name;
                var installedSemanticPropertyList = installedSemanticList.Find(x => x.Id == commonSemanticId).GetProperties();
                var uploadedSemanticPropertyList = uploadedSemanticList.Find(x => x.Id == commonSemanticId).GetProperties();
                var installedActionList = installedSemanticList.Find(x => x.Id == commonSemanticId).GetOperations();
                var uploadedActionList = uploadedSemanticList.Find(x => x.Id == commonSemanticId).GetOperations();

                bool dataPointEqual = CompareDataPoints(installedSemanticPropertyList, uploadedSemanticPropertyList);
                bool actionEqual = CompareActions(installedActionList, uploadedActionList);
                bool actionArgsEqual = CompareActionArgs(installedActionList, uploadedActionList);
                bool protocolDefinitionEqual;
                DeviceDefinition uploadDeviceList = uploadedProtocolList.Find(x => x.id == commonSemanticId);
                if (uploadDeviceList != null)
                {
                    Log.Debug("Semantic device present in protocol definition : {Id}", uploadDeviceList.id);
                    var uploadedTransactionList = uploadDeviceList.Transaction;
                    var installedTransactionList = installedProtocolList.Find(x => x.id == commonSemanticId)?.Transaction;
                    // Transaction references count only when both sides have a list. If either is
                    // null, that check reports no difference.
                    bool transactionEqual = uploadedTransactionList != null && installedTransactionList != null && CompareTransactions(uploadedTransactionList, installedTransactionList);

                    var uploadedApiTypeIdList = uploadDeviceList.ApiTypeId;
                    var installedApiTypeIdList = installedProtocolList.Find(x => x.id == commonSemanticId)?.ApiTypeId;
                    bool apiKeyEqual = uploadedApiTypeIdList != null && installedApiTypeIdList != null && CompareApiKey(uploadedApiTypeIdList, installedApiTypeIdList);
                    // Despite the name, true means that at least one of the comparisons found a
                    // difference, which marks the type as Updated.
                    protocolDefinitionEqual = dataPointEqual || actionEqual || transactionEqual || apiKeyEqual || actionArgsEqual;
                }
                else
                    protocolDefinitionEqual = dataPointEqual || actionEqual || actionArgsEqual;

                if (protocolDefinitionEqual)
                {
                    Log.Debug("Semantic device ids having data points, actions, transactions and api type ids added:{CommonSemanticId}", commonSemanticId);
                    typesUpdateResult.Add(new TypesUpdateDiffView(commonSemanticId, diffDeviceName, TypesUpdateResult.Updated));
                }
            }

            List<ProtocolDefinition> installedProtocolTransactionList = ProtocolDefinitionService.GetProtocolDefinitionList();
            List<ProtocolDefinition> uploadedProtocolTransactionList = ProtocolDefinitionService.GetProtocolDefinitionList(true);
            typesUpdateResult.AddRange(CompareProtocolDefinitions(installedProtocolTransactionList, uploadedProtocolTransactionList));

            //Get the Certified Devices which is currently installed and the uploaded certified device id
            PaginatedItems<CertifiedDeviceView> certifiedDevices = CertifiedDevicesService.GetCertifiedDevices(null, null, false, 0, 1000);
            IEnumerable<string> installedCertifiedDevicesId = certifiedDevices.Items.Select(x => x.DeviceTypeInternalId);
            IEnumerable<string> uploadedCertifiedDevicesId = uploadedCertifiedDevices.Devices.Select(x => x.DeviceTypeInternalId);

            //Compare the Certified Devices in both the devices
            IEnumerable<string> diffCertifiedDevicesIdInstalled = installedCertifiedDevicesId.Except(uploadedCertifiedDevicesId);
            IEnumerable<string> diffCertifiedDevicesIdUploaded = uploadedCertifiedDevicesId.Except(installedCertifiedDevicesId);
            typesUpdateResult.AddRange(CompareCertifiedDevices(diffCertifiedDevicesIdInstalled, diffCertifiedDevicesIdUploaded, certifiedDevices.Items.ToList(), uploadedCertifiedDevices.Devices));

            return typesUpdateResult;
        }

        /// <summary>
        /// Protocol ids that appear only on one side come first, then changes inside protocols
        /// present on both sides.
        /// </summary>
        private List<TypesUpdateDiffView> CompareProtocolDefinitions(List<ProtocolDefinition> installedProtocolTransactionList, List<ProtocolDefinition> uploadedProtocolTransactionList)
        {
            List<TypesUpdateDiffView> typesUpdateResult = new();
            typesUpdateResult.AddRange(CompareProtocolIdList(installedProtocolTransactionList, uploadedProtocolTransactionList));
            typesUpdateResult.AddRange(CompareProtocolTransactions(installedProtocolTransactionList, uploadedProtocolTransactionList));
            return typesUpdateResult;
        }

        /// <summary>
        /// A protocol present on both sides is Updated when its action key sets differ. The
        /// uploaded name is used if actions were added, the installed name if actions were only
        /// removed. Protocols with changed transaction assignments are appended afterwards, so one
        /// id can appear twice.
        /// </summary>
        private List<TypesUpdateDiffView> CompareProtocolTransactions(List<ProtocolDefinition> installedProtocolTransactionList, List<ProtocolDefinition> uploadedProtocolTransactionList)
        {
            List<string> installedProtocolIdList = installedProtocolTransactionList.Select(x => x.Id).ToList();
            List<string> uploadedProtocolIdList = uploadedProtocolTransactionList.Select(x => x.Id).ToList();
            IEnumerable<string> commonProtocolIdList = installedProtocolIdList.Intersect(uploadedProtocolIdList);
            Log.Debug("protocols installed: {Installed} uploaded: {Uploaded} common: {Common}",
                installedProtocolIdList.Count, uploadedProtocolIdList.Count, commonProtocolIdList.Count());
            List<TypesUpdateDiffView> typesUpdateResult = new();
            foreach (var commonProtocolId in commonProtocolIdList)
            {
                Log.Debug("Protocol ids that are common in protocol definitions:{CommonProtocolId}", commonProtocolId);
                var installedActionList = installedProtocolTransactionList.Find(x => x.Id == commonProtocolId).ProtocolProfile.Actions.Keys;
                var uploadedActionList = uploadedProtocolTransactionList.Find(x => x.Id == commonProtocolId).ProtocolProfile.Actions.Keys;
                var diffInstalledActionList = installedActionList.Except(uploadedActionList);
                var diffUploadedActionList = uploadedActionList.Except(installedActionList);
                if (diffUploadedActionList.Any())
                {
                    var typesUpdateDiffView = new TypesUpdateDiffView(commonProtocolId, uploadedProtocolTransactionList.Find(x => x.Id == commonProtocolId).Name,
                        TypesUpdateResult.Updated);
                    typesUpdateResult.Add(typesUpdateDiffView);
                }
                else if (diffInstalledActionList.Any())
                {
                    var typesUpdateDiffView = new TypesUpdateDiffView(commonProtocolId, installedProtocolTransactionList.Find(x => x.Id == commonProtocolId).Name,
                        TypesUpdateResult.Updated);
                    typesUpdateResult.Add(typesUpdateDiffView);
                }
            }

            var protocolIdWithTransactionsChanges = CompareTransactionAssignments(installedProtocolTransactionList, uploadedProtocolTransactionList);
            if (protocolIdWithTransactionsChanges.Count > 0)
            {
                foreach (string protocolId in protocolIdWithTransactionsChanges)
                {
                    var typesUpdateDiffView = new TypesUpdateDiffView(protocolId, installedProtocolTransactionList.Find(x => x.Id == protocolId).Name,
                        TypesUpdateResult.Updated);
                    typesUpdateResult.Add(typesUpdateDiffView);
                }
            }

            return typesUpdateResult;
        }

	    /// <summary>
	    /// Returns protocol ids whose send messages changed in transactions found on both sides.
	    /// Only one direction is checked: message ids, user-assigned action argument names and
	    /// constant values that exist installed but are missing uploaded. An id can be added once
	    /// per differing message.
	    /// </summary>
	    private List<string> CompareTransactionAssignments(List<ProtocolDefinition> installedProtocolTransactionList, List<ProtocolDefinition> uploadedProtocolTransactionList)
        {
            List<string> diffProtocolIdList = new();

            foreach (var protocol in installedProtocolTransactionList)
            {
                var installedTransactionList = protocol.Protocol.ProtocolDomain.Transactions.ToList();
                List<TransactionDefinition> uploadedTransactionList;
                // When no uploaded protocol has this id, Find returns null and the dereference
                // throws; the catch turns that into skipping the protocol. Any other exception
                // here is skipped the same way.
                try
                {
                    uploadedTransactionList = uploadedProtocolTransactionList.Find(x => x.Id == protocol.Id).Protocol.ProtocolDomain.Transactions.ToList();
                }
                catch
                {
                    continue;
                }

                var installedTransactionSendMessageDictionary = GetSendMessage(installedTransactionList);
                var uploadedTransactionSendMessageDictionary = GetSendMessage(uploadedTransactionList);

                foreach (var installedTransaction in installedTransactionSendMessageDictionary)
                {
                    if (uploadedTransactionSendMessageDictionary.TryGetValue(installedTransaction.Key, out var uploadedSendMessageList))
                    {
                        var installedSendMessageIdList = installedTransaction.Value.Select(x => x.id).ToList();
                        var uploadedSendMessageIdList = uploadedSendMessageList.Select(x => x.id).ToList();
                        if (installedSendMessageIdList.Except(uploadedSendMessageIdList).Any())
                        {
                            diffProtocolIdList.Add(protocol.Id);
                        }
                        else
                        {
                            foreach (var message in installedTransaction.Value)
                            {
                                // The Find calls below succeed because the branch is only reached
                                // when every installed message id also exists in the uploaded
                                // list.
                                var installedLinkedActionArgNameList = message.UserAssignment.Select(x => x.actionArgName);
                                var uploadedLinkedActionArgNameList = uploadedSendMessageList.Find(x => x.id == message.id).UserAssignment.Select(x => x.actionArgName);
                                var diffLinkedAction = installedLinkedActionArgNameList.Except(uploadedLinkedActionArgNameList);

                                var installedConstantAssignmentList = message.ConstantAssignment.Select(x => x.value);
                                var uploadedConstantAssignmentList = uploadedSendMessageList.Find(x => x.id == message.id).ConstantAssignment.Select(x => x.value);
                                var diffConstantAssignmentList = installedConstantAssignmentList.Except(uploadedConstantAssignmentList);

                                if (diffConstantAssignmentList.Any() || diffLinkedAction.Any())
                                {
                                    diffProtocolIdList.Add(protocol.Id);
                                }
                            }
                        }
                    }
                }
            }

            return diffProtocolIdList;
        }

        /// <summary>
        /// Maps each transaction id to the SendMessage items found directly in its entry block, in
        /// block order. Nested blocks are not searched, and a repeated transaction id makes Add
        /// throw.
        /// </summary>
        private Dictionary<string, List<Dratavo.Connect.ProtocolDefinitions.Parser.SendMessage>> GetSendMessage(IEnumerable<TransactionDefinition> transactions)
        {
            Dictionary<string, List<Dratavo.Connect.ProtocolDefinitions.Parser.SendMessage>> transactionNameSendMessagePair = new();

            foreach (var transaction in transactions)
            {
                List<Dratavo.Connect.ProtocolDefinitions.Parser.SendMessage> sendMessageList = new();
                foreach (var item in transaction.EntryBlock.Items.ToList())
                {
                    if (item is Dratavo.Connect.ProtocolDefinitions.Parser.SendMessage sendMessage)
                    {
                        sendMessageList.Add(sendMessage);
                    }
                }

                transactionNameSendMessagePair.Add(transaction.id, sendMessageList);
            }

            return transactionNameSendMessagePair;
        }

        /// <summary>
        /// Protocol ids only on the installed side become Deleted with the installed name, and ids
        /// only on the uploaded side become New with the uploaded name.
        /// </summary>
        private List<TypesUpdateDiffView> CompareProtocolIdList(List<ProtocolDefinition> installedProtocolTransactionList, List<ProtocolDefinition> uploadedProtocolTransactionList)
        {
            List<string> installedProtocolIdList = installedProtocolTransactionList.Select(x => x.Id).ToList();
            List<string> uploadedProtocolIdList = uploadedProtocolTransactionList.Select(x => x.Id).ToList();
            IEnumerable<string> diffProtocolIdInstalled = installedProtocolIdList.Except(uploadedProtocolIdList);
            IEnumerable<string> diffProtocolIdUploaded = uploadedProtocolIdList.Except(installedProtocolIdList);

            List<TypesUpdateDiffView> typesUpdateResult = new();
            foreach (string diffProtocolId in diffProtocolIdInstalled)
            {
                Log.Debug("Protocol ids that are deleted from protocol definitions:{DiffProtocolId}", diffProtocolId);
                TypesUpdateDiffView typesUpdateDiffView = new(diffProtocolId, installedProtocolTransactionList.Find(x => x.Id == diffProtocolId).Name,
                    TypesUpdateResult.Deleted);
                typesUpdateResult.Add(typesUpdateDiffView);
            }

            foreach (string diffProtocolId in diffProtocolIdUploaded)
            {
                Log.Debug("Protocol ids that are added to protocol definitions:{DiffProtocolId}", diffProtocolId);
                TypesUpdateDiffView typesUpdateDiffView = new(diffProtocolId, uploadedProtocolTransactionList.Find(x => x.Id == diffProtocolId).Name,
                    TypesUpdateResult.New);
                typesUpdateResult.Add(typesUpdateDiffView);
            }

            return typesUpdateResult;
        }

        /// <summary>
        /// Same split as for protocols, applied to semantic entity ids. Names are taken from the
        /// side where each id occurs.
        /// </summary>
        private List<TypesUpdateDiffView> CompareDeviceIdsInSemanticModel(IEnumerable<string> diffDeviceIdInstalled, IEnumerable<string> diffDeviceIdUploaded, List<ISemanticModel> installedSemanticList, List<ISemanticModel> uploadedSemanticList)
        {
            List<TypesUpdateDiffView> typesUpdateResult = new();
            foreach (string diffSemanticId in diffDeviceIdInstalled)
            {
                Log.Debug("Semantic device ids that are deleted from semantic models:{DiffSemanticId}", diffSemanticId);
                TypesUpdateDiffView typesUpdateDiffView = new(diffSemanticId, installedSemanticList.Find(x => x.Id == diffSemanticId).Name,
                    TypesUpdateResult.Deleted);
                typesUpdateResult.Add(typesUpdateDiffView);
            }

            foreach (string diffSemanticId in diffDeviceIdUploaded)
            {
                Log.Debug("Semantic device ids that are added in semantic models:{DiffSemanticId}", diffSemanticId);
                TypesUpdateDiffView typesUpdateDiffView = new(diffSemanticId, uploadedSemanticList.Find(x => x.Id == diffSemanticId).Name,
                    TypesUpdateResult.New);
                typesUpdateResult.Add(typesUpdateDiffView);
            }

            return typesUpdateResult;
        }

        /// <summary>
        /// Removed certified entries are reported from the installed views. New entries are
        /// reported only when the in-memory cache already knows a type with that internal id, using
        /// the cache's name.
        /// </summary>
        private List<TypesUpdateDiffView> CompareCertifiedDevices(IEnumerable<string> diffInstalledCertifiedDevicesIds, IEnumerable<string> diffUploadedCertifiedDevicesIds,
            List<CertifiedDeviceView> installedCertifiedDeviceViews, List<CertifiedDeviceView> uploadedCertifiedDeviceViews)
        {
            List<TypesUpdateDiffView> typesUpdateResult = new();

            foreach (string diffInstalledCertifiedDeviceId in diffInstalledCertifiedDevicesIds)
            {
                var deleteCertifiedDeviceView = installedCertifiedDeviceViews.First(x => x.DeviceTypeInternalId == diffInstalledCertifiedDeviceId);
                TypesUpdateDiffView typesUpdateDiffView = new(deleteCertifiedDeviceView.DeviceTypeInternalId, deleteCertifiedDeviceView.DeviceTypeName,
                    TypesUpdateResult.Deleted);
                typesUpdateResult.Add(typesUpdateDiffView);
            }

            foreach (string diffUploadedCertifiedDeviceId in diffUploadedCertifiedDevicesIds)
            {
                // First cannot fail here, because the id was taken from this same uploaded list.
                var newCertifiedDeviceView = uploadedCertifiedDeviceViews.First(x => x.DeviceTypeInternalId == diffUploadedCertifiedDeviceId);
                var deviceType = DeviceTypesInMemoryService.FindByInternalId(diffUploadedCertifiedDeviceId);
                if (deviceType != null)
                {
                    TypesUpdateDiffView typesUpdateDiffView = new(deviceType.InternalId, deviceType.Name, TypesUpdateResult.New);
                    typesUpdateResult.Add(typesUpdateDiffView);
                }
            }

            return typesUpdateResult;
        }

        /// <summary>
        /// True when the property id sets differ in either direction. For example {t, h} against
        /// {t} gives the difference {h}, so the result is true. Duplicates and order are ignored.
        /// </summary>
        private bool CompareDataPoints(IEnumerable<ISemanticDataPoint> installedSemanticPropertyList, IEnumerable<ISemanticDataPoint> uploadedSemanticPropertyList)
        {
            List<string> installedDataPointIds = installedSemanticPropertyList.Select(x => x.Property.Id).ToList();
            List<string> uploadedDataPointIds = uploadedSemanticPropertyList.Select(x => x.Property.Id).ToList();
            IEnumerable<string> diffDataPointIdsInstalled = installedDataPointIds.Except(uploadedDataPointIds);
            IEnumerable<string> diffDataPointIdsUploaded = uploadedDataPointIds.Except(installedDataPointIds);
            return diffDataPointIdsInstalled.Any() || diffDataPointIdsUploaded.Any();
        }

        /// <summary>
        /// True when the operation id sets differ in either direction. Operations with the same id
        /// are not inspected; CompareActionArgs does that.
        /// </summary>
        private bool CompareActions(IEnumerable<Dratavo.Connect.SemanticEngine.Models.Operations.ISemanticEntityOperation> installedActionList, IEnumerable<Dratavo.Connect.SemanticEngine.Models.Operations.ISemanticEntityOperation> uploadedActionList)
        {
            List<string> installedActionIds = installedActionList.Select(x => x.Operation.Id).ToList();
            List<string> uploadedActionIds = uploadedActionList.Select(x => x.Operation.Id).ToList();
            IEnumerable<string> diffActionIdsInstalled = installedActionIds.Except(uploadedActionIds);
            IEnumerable<string> diffActionIdsUploaded = uploadedActionIds.Except(installedActionIds);
            return diffActionIdsInstalled.Any() || diffActionIdsUploaded.Any();
        }

        /// <summary>
        /// Checks only operations present on both sides. True if any of them has different inputs
        /// according to CompareInputDicts.
        /// </summary>
        private bool CompareActionArgs(IEnumerable<Dratavo.Connect.SemanticEngine.Models.Operations.ISemanticEntityOperation> installedActionList, 
            IEnumerable<Dratavo.Connect.SemanticEngine.Models.Operations.ISemanticEntityOperation> uploadedActionList)
        {
	        bool actionInputChanged = false;
            List<ISemanticOperation> installedActionIds = installedActionList.Select(x => x.Operation).ToList();
            List<ISemanticOperation> uploadedActionIds = uploadedActionList.Select(x => x.Operation).ToList();
            foreach (var installedAction in installedActionIds)
            {
                var uploadedAction = uploadedActionIds.Find(x => x.Id == installedAction.Id);
                if (uploadedAction != null && !CompareInputDicts(installedAction.InputsDict, uploadedAction.InputsDict))
                {
                    actionInputChanged = true;
                }
            }

            return actionInputChanged;
        }

        /// <summary>
        /// Returns true when both are null, or when both have the same key set and each key has the
        /// same DatapointReference on both sides (compared with !=). Exactly one null dictionary
        /// counts as different.
        /// </summary>
        private bool CompareInputDicts(IReadOnlyDictionary<string, Dratavo.Connect.SemanticEngine.Models.Operations.IOperationInput> installedInputDict, IReadOnlyDictionary<string, Dratavo.Connect.SemanticEngine.Models.Operations.IOperationInput> uploadedInputDict)
        {
            if (installedInputDict == null && uploadedInputDict == null)
            {
                return true;
            }

            if (installedInputDict == null || uploadedInputDict == null)
            {
                return false;
            }

            List<string> installedInputKeys = installedInputDict.Keys.ToList();
            List<string> uploadedInputKeys = uploadedInputDict.Keys.ToList();
            IEnumerable<string> diffDataPointIdsInstalled = installedInputKeys.Except(uploadedInputKeys);
            IEnumerable<string> diffDataPointIdsUploaded = uploadedInputKeys.Except(installedInputKeys);
            if (diffDataPointIdsInstalled.Any() || diffDataPointIdsUploaded.Any())
            {
                return false;
            }

            foreach (var keyValuePair in installedInputDict)
            {
                // The indexer cannot throw here, because the key sets were shown to be equal
                // above.
                var uploadedInput = uploadedInputDict[keyValuePair.Key];
                if (uploadedInput == null)
                {
                    return false;
                }
                if (uploadedInput.DatapointReference != keyValuePair.Value.DatapointReference)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// True when the trid sets differ in either direction. The comparison is symmetric, so the
        /// order of the arguments does not affect the result.
        /// </summary>
        private bool CompareTransactions(List<Dratavo.Connect.ProtocolDefinitions.Parser.TransactionReference> uploadedTransactionList, List<Dratavo.Connect.ProtocolDefinitions.Parser.TransactionReference> installedTransactionList)
        {
            var installedTransactionIdList = installedTransactionList.Select(x => x.trid).ToList();
            var uploadedTransactionIdList = uploadedTransactionList.Select(x => x.trid).ToList();
            IEnumerable<string> diffTransactionIdsInstalled = installedTransactionIdList.Except(uploadedTransactionIdList);
            IEnumerable<string> diffTransactionIdsUploaded = uploadedTransactionIdList.Except(installedTransactionIdList);
            return diffTransactionIdsInstalled.Any() || diffTransactionIdsUploaded.Any();
        }

        /// <summary>
        /// True when the ApiTypeId id sets differ in either direction.
        /// </summary>
        private bool CompareApiKey(List<ApiTypeId> uploadedApiTypeIdList, List<ApiTypeId> installedApiTypeIdList)
        {
            var installedApiTypeIdKeyList = installedApiTypeIdList.Select(x => x.id).ToList();
            var uploadedApiTypeIdKeyList = uploadedApiTypeIdList.Select(x => x.id).ToList();
            IEnumerable<string> diffApiTypeIdListsInstalled = installedApiTypeIdKeyList.Except(uploadedApiTypeIdKeyList);
            IEnumerable<string> diffApiTypeIdListsUploaded = uploadedApiTypeIdKeyList.Except(installedApiTypeIdKeyList);
            return diffApiTypeIdListsInstalled.Any() || diffApiTypeIdListsUploaded.Any();
        }

        /// <summary>
        /// The query key decides which source is filtered by the parameter and supplies the
        /// candidate ids: "name" filters device types, "model" filters certified devices,
        /// "protocol" filters protocol names. Any other key throws.
        /// </summary>
        private PaginatedItems<DeviceTypeInfoView> FindDeviceTypes(ApplicationDbContext context, string queryKey, string queryParameter, string sortProperty, bool sortAsc,
            int skip, int take)
        {
            var deviceTypeInfos = new List<DeviceTypeInfoView>();
            IDictionary<int, DeviceType> deviceTypes;
            IDictionary<int, IEnumerable<CertifiedDeviceView>> certifiedDevices;
            IDictionary<int, IList<string>> protocols;
            List<int> deviceTypeIds;
            var certifiedDeviceTypeIds = CertifiedDevicesService.GetCertifiedTypes();

            switch (queryKey.ToLower())
            {
                case DefaultSortProperty:
                    {
                        deviceTypes = DeviceTypesInMemoryService.GetNonAbstractTypesDictionary(queryParameter);
                        certifiedDevices = CertifiedDevicesService.FindCertifiedDevicesDictionaryByName(string.Empty);
                        protocols = ProtocolsDatabaseService.GetProtocolNameDictionaryWithDeviceType(context, string.Empty);
                        deviceTypeIds = deviceTypes.Keys.ToList();
                    }
                    break;
                case "model":
                    {
                        deviceTypes = DeviceTypesInMemoryService.GetNonAbstractTypesDictionary(string.Empty);
                        certifiedDevices = CertifiedDevicesService.FindCertifiedDevicesDictionaryByName(queryParameter);
                        protocols = ProtocolsDatabaseService.GetProtocolNameDictionaryWithDeviceType(context, string.Empty);
                        deviceTypeIds = certifiedDevices.Keys.ToList();
                    }
                    break;
                case "protocol":
                    {
                        deviceTypes = DeviceTypesInMemoryService.GetNonAbstractTypesDictionary(string.Empty);
                        certifiedDevices = CertifiedDevicesService.FindCertifiedDevicesDictionaryByName(string.Empty);
                        protocols = ProtocolsDatabaseService.GetProtocolNameDictionaryWithDeviceType(context, queryParameter);
                        deviceTypeIds = protocols.Keys.ToList();
                    }
                    break;
                default:
                    Log.Error("Invalid query parameters.");
                    throw new InvalidArgumentException(ErrorCode.InvalidQueryParamter, "Invalid query parameters.");
            }
            // Candidates are restricted to certified types. Any id that the unfiltered or filtered
            // type dictionary lacks is skipped in the loop.
            deviceTypeIds = deviceTypeIds.Intersect(certifiedDeviceTypeIds).ToList();
            foreach (int deviceTypeId in deviceTypeIds)
            {
                if (!deviceTypes.TryGetValue(deviceTypeId, out DeviceType deviceType)) continue;
                // A missing model or protocol entry leaves the value null, and the view then gets
                // null lists rather than empty ones.
                certifiedDevices.TryGetValue(deviceTypeId, out var tempCertifiedDevice);
                protocols.TryGetValue(deviceTypeId, out var tempProtocol);
                DeviceTypeInfoView deviceTypeInfo = new()
                {
                    Id = deviceTypeId,
                    Name = deviceType.Name,
                    Models = tempCertifiedDevice?.Select(m => m.Model).ToList(),
                    Protocols = tempProtocol?.ToList(),
                    Deactivated = deviceType.Deactivated
                };
                deviceTypeInfos.Add(deviceTypeInfo);
            }

            return PaginateDeviceTypeInfoView(deviceTypeInfos, sortProperty, sortAsc, skip, take);
        }

        /// <summary>
        /// Counts the items before paging, validates skip and take, sorts, then returns one page.
        /// Example: 25 items, skip 20, take 10 → items 21 to 25 with TotalCount 25.
        /// </summary>
        private PaginatedItems<DeviceTypeInfoView> PaginateDeviceTypeInfoView(IEnumerable<DeviceTypeInfoView> deviceTypeInfos, string sortProperty, bool sortAsc, int skip,
            int take)
        {
            IEnumerable<DeviceTypeInfoView> filteredItems = deviceTypeInfos.ToList();
            var totalItems = filteredItems.Count();

            PaginationExtensions.ValidatePaginationParameter(skip, take);

            // A null, empty or blank sort property falls back to sorting by name.
            if (string.IsNullOrWhiteSpace(sortProperty))
            {
                sortProperty = DefaultSortProperty;
            }

            switch (sortProperty.ToLower())
            {
                case DefaultSortProperty:
                    filteredItems = sortAsc
                        ? filteredItems.OrderBy(item => item.Name)
                        : filteredItems.OrderByDescending(item => item.Name);
                    break;

                case "protocol":
                    // Sorts by each item's first protocol. Items with no protocols get a null key,
                    // and the default string comparer places null before any string, so they come
                    // first when sorting ascending.
                    filteredItems = sortAsc
                        ? filteredItems.OrderBy(item => item.Protocols?.FirstOrDefault())
                        : filteredItems.OrderByDescending(item => item.Protocols?.FirstOrDefault());
                    break;
                case "deactivated":
                    filteredItems = sortAsc
                        ? filteredItems.OrderBy(item => item.Deactivated)
                        : filteredItems.OrderByDescending(item => item.Deactivated);
                    break;

                default:
                    // An unknown sort key is rejected with InvalidParameter.
                    throw new InvalidArgumentException(ErrorCode.InvalidParameter, nameof(sortProperty));
            }

            // Skip and Take run after sorting, so a page is a window into the fully ordered list.
            filteredItems = filteredItems.Skip(skip).Take(take);

            return new PaginatedItems<DeviceTypeInfoView>
            {
                Items = filteredItems.ToList(),
                TotalCount = totalItems
            };
        }
        
        #endregion
    }
}
