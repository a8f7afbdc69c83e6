/*
 * Loads protocol definition files (*.def) and their adapter files (*.pa) from a folder, keeps them
 * in memory, and answers lookups on them. There are two parallel sets of state. The installed set
 * comes from MSParameterInfo.ProtocolBaseDir and is written to the database and device views. The
 * uploaded set comes from a folder the caller names, is only validated, and is cleared on each
 * upload. For both sets the flow is the same: each .def becomes a ProtocolDefinition keyed by Id,
 * and files that share an Id have their domains merged. Every definition is then validated, paired
 * by Id with its adapter XML, and profiles sharing an Id get one combined list of API type ids.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

using Serilog;

using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.Protocols;
using Dratavo.IoT.ManagementServer.Services.Database;
using Dratavo.IoT.ManagementServer.Services.DeviceViews;
using Dratavo.IoT.ManagementServer.Services.Scheduling.Jobs;
using Dratavo.IoT.ProtocolDefinitions.Models.Profile;
using Dratavo.IoT.ProtocolDefinitions.Parser;
using Dratavo.IoT.Protocols.Stacks.Mqtt.Utilities;
using Dratavo.IoT.Protocols.Stacks.Onvif.Utilities;
using Dratavo.IoT.Protocols.Stacks.Rest.Utilities;
using Dratavo.IoT.Protocols.Stacks.Snmp.Utilities;
using Dratavo.IoT.Protocols.Utilities.PACommon;
using Dratavo.IoT.Protocols.Utilities.PADefinitions;
using Dratavo.IoT.SemanticEngine;

namespace Dratavo.IoT.ManagementServer.Services.ProtocolDefinitions
{
    public class ProtocolDefinitionService : IProtocolDefinitionService
    {
        #region Fields

        /// <summary>
        /// Compared against the start of the stored adapter XML. GetProtocolAdapterData stores
        /// XDocument.ToString() output, which begins at the root element, so this marks a RestAPI
        /// adapter.
        /// </summary>
        private const string RestApiPrefix = "<RestAPI ";
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);

        /// <summary>
        /// Installed definitions keyed by Id. A later file with the same Id replaces the stored
        /// entry once its domain has been merged with the stored one.
        /// </summary>
        private readonly Dictionary<string, ProtocolDefinition> definitions = [];
        /// <summary>
        /// Uploaded counterpart of definitions, emptied at the start of every
        /// LoadProtocolDefinitionFromFile call.
        /// </summary>
        private readonly Dictionary<string, ProtocolDefinition> uploadedDefinitions = [];

        /// <summary>
        /// Filled from each installed definition's devices after processing. The getters hand out
        /// this list instance itself, not a copy.
        /// </summary>
        private readonly List<Device> installedDeviceList = [];
        private readonly List<Device> uploadedDeviceList = [];

        /// <summary>
        /// Installed definitions in the order they were added. GetRestApiDeviceProfiles and
        /// GetProtocolInternalIdToCredentialTypeMap read from this list, or from the uploaded one.
        /// </summary>
        private readonly List<ProtocolDefinition> installedProtocolList = [];
        private readonly List<ProtocolDefinition> uploadedProtocolList = [];

        /// <summary>
        /// Domain per definition Id, kept in step with definitions and passed to ValidateProtocol
        /// for that Id.
        /// </summary>
        private readonly Dictionary<string, Domain> domains = [];
        private readonly Dictionary<string, Domain> uploadedDomains = [];

        #endregion

        #region Constructors

        public ProtocolDefinitionService(
            IMsDbContextFactory factory,
            ISemanticEngine semanticEngine,
            IProtocolsDatabaseService protocolsDatabaseService,
            IDeviceTypesDatabaseService deviceTypesDatabaseService,
            IDeviceViewService deviceViewService)
        {
            DbContextFactory = factory;
            SemanticEngine = semanticEngine;
            ProtocolsDatabaseService = protocolsDatabaseService;
            DeviceTypesDatabaseService = deviceTypesDatabaseService;
            DeviceViewService = deviceViewService;
        }

        #endregion

        #region Properties

        private IMsDbContextFactory DbContextFactory { get; }

        private ISemanticEngine SemanticEngine { get; }

        private IProtocolsDatabaseService ProtocolsDatabaseService { get; }

        private IDeviceTypesDatabaseService DeviceTypesDatabaseService { get; }

        private IDeviceViewService DeviceViewService { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Searches only the installed definitions; uploaded ones are never found here.
        /// </summary>
        public bool TryGetProtocolDefinition(string id, out IProtocolDefinition? definition)
        {
            definition = null;
            if (definitions.TryGetValue(id, out var tmpDef))
            {
                definition = tmpDef;
                return true;
            }
            return false;
        }

        public bool TryGetProtocolDefinitionFileName(string id, out string? filename)
        {
            filename = null;
            if (definitions.TryGetValue(id, out var tmpDef))
            {
                filename = tmpDef.FileName;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Does nothing when the base folder is missing. A failure in one file is logged and only
        /// that file is skipped. An exception outside the per-file loop is logged and stops the
        /// remaining steps, including the database writes.
        /// </summary>
        public void ProcessProtocolDefinitions()
        {
            try
            {
                if (Directory.Exists(MSParameterInfo.ProtocolBaseDir))
                {
                    var files = Directory.GetFiles(MSParameterInfo.ProtocolBaseDir, "*.def", SearchOption.TopDirectoryOnly);
                    // One context is created here and shared by every definition's database writes
                    // below.
                    var dbContext = DbContextFactory.CreateNewApplicationDbContext();

                    var adapterData = GetProtocolAdapterData(MSParameterInfo.ProtocolBaseDir);
                    foreach (var file in files)
                    {
                        var definition = new ProtocolDefinition(file, DeviceTypesDatabaseService, ProtocolsDatabaseService, SemanticEngine);
                        try
                        {
                            Log.Debug("Loading protocol from file:{File}", file);
                            if (definition.LoadProtocol())
                            {
                                Log.Debug("Loading of protocol:{ProtocolDefinitionName} was successful", definition.Name);
                                // The first file seen for an Id is stored as loaded, together with
                                // its domain.
                                if (!definitions.ContainsKey(definition.Id))
                                {
                                    definitions.Add(definition.Id, definition);
                                    domains.Add(definition.Id, definition.Domain as Domain);
                                }
                                else
                                {
                                    // Merging needs both the new file's domain and the stored one
                                    // to be Domain instances. Otherwise the new file is dropped
                                    // and the stored entry stays.
                                    if (!(definition.Protocol.ProtocolDomain is Domain domain) ||
                                        !(definitions[definition.Id].Domain is Domain tempDomain))
                                    {
                                        Log.Error("Could not merge {ProtocolDefinitionId}", definition.Id);
                                        continue;
                                    }

                                    // A null result from Merge means the domains could not be
                                    // combined, so the new file is skipped. On success the merged
                                    // domain is attached to the new definition, which then
                                    // replaces the stored one. Example: a.def and b.def both with
                                    // Id "X" leave definitions["X"] holding b's definition with
                                    // the combined domain.
                                    domain = tempDomain.Merge(domain);
                                    if (domain is null)
                                    {
                                        Log.Error("Failed To Merge Domains. Not adding to Database");
                                        continue;
                                    }
                                    definition.Protocol.ProtocolDomain = domain;

                                    AddOrReplaceDictionaryEntry(definitions, definition, definition.Id);
                                    AddOrReplaceDictionaryEntry(domains, domain, definition.Id);
                                }
                            }
                            else
                            {
                                Log.Debug("Loading of protocol in file:{File} failed - ignoring this protocol", file);
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Error(e, "Exception loading of protocol in file:{File}.", file);
                        }
                    }
                    foreach (var definition in definitions.Values)
                    {
                        Log.Debug("Validating Protocol {DefinitionName} {DefinitionId}", definition.Name, definition.Id);
                        // A failed validation is only logged. The definition is kept, gets its
                        // adapter XML and is still written to the database.
                        if (!definition.Protocol.ValidateProtocol(definition.SemanticEngine, domains[definition.Id]))
                        {
                            Log.Debug("Validation of Protocol {DefinitionId} Failed", definition.Id);
                        }
                        // Scans every adapter Id for a match with this definition. Adapter Ids are
                        // unique dictionary keys, so at most one adapter XML is attached.
                        foreach (var id in adapterData.Keys)
                        {
                            if (definition.Id == id)
                            {
                                Log.Debug("Adding pa for {DefinitionId}", definition.Id);
                                definition.protocolAdapterXml = adapterData[id];
                            }
                        }
                    }
                    Log.Information("Finished Validating Protocols, adding definitions to database");

                    // The union runs only after all definitions are collected, because profiles
                    // with the same Id can come from different definition files.
                    var unionMap = BuildApiTypeUnionMap(definitions.Values);
                    ApplyApiTypeUnion(definitions.Values, unionMap);
                    installedProtocolList.AddRange(definitions.Values);
                    foreach (var definition in definitions.Values)
                    {
                        Log.Debug("Adding to DB: def name: {DefName} filename: {DefFileName} id: {DefId}",
                            definition.Name, definition.FileName, definition.Id);
                        // Writes each definition through the shared context, then records its
                        // devices in the installed device list.
                        definition.CreateDatabaseEntriesAndDeviceViews(dbContext, DeviceViewService);
                        installedDeviceList.AddRange(definition.Domain.ProtocolDefinition.Devices);
                    }
                    Log.Information("Definitions Added to database Succesfully");
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to process device profiles.");
            }
        }

        /// <summary>
        /// Returns the live internal list, so changes a caller makes to it change the service's
        /// state. The list is empty until loading has run.
        /// </summary>
        public List<Device> GetProtocolDeviceList(bool isUploaded)
        {
            return isUploaded ? uploadedDeviceList : installedDeviceList;
        }

        public List<ProtocolDefinition> GetProtocolDefinitionList(bool isUploaded)
        {
            return isUploaded ? uploadedProtocolList : installedProtocolList;
        }

        /// <summary>
        /// Keeps only definitions whose adapter XML begins with a RestAPI root. Definitions without
        /// adapter XML are left out, and the result flattens their device profiles.
        /// </summary>
        public List<IProfileRepresentation> GetRestApiDeviceProfiles(bool isUploaded)
        {
            return GetProtocolDefinitionList(isUploaded)
                .Where(x => x.protocolAdapterXml != null && x.protocolAdapterXml.StartsWith(RestApiPrefix))
                .SelectMany(x => x.DeviceProfiles)
                .ToList();
        }

        /// <summary>
        /// Upload counterpart of ProcessProtocolDefinitions, using the caller's folder, pattern and
        /// semantic engine. It writes nothing to the database and has no surrounding catch, so
        /// exceptions reach the caller. It returns true even when validation fails or a merge is
        /// skipped.
        /// </summary>
        public bool LoadProtocolDefinitionFromFile(string directoryPath, string searchPattern, SearchOption searchOption, ISemanticEngine? semanticEngine)
        {
            var files = Directory.GetFiles(directoryPath, searchPattern, searchOption);

            var adapterData = GetProtocolAdapterData(directoryPath);

            // The earlier upload is discarded before any file is read, so a failed upload does not
            // leave the previous upload in place.
            uploadedDeviceList.Clear();
            uploadedProtocolList.Clear();
            uploadedDefinitions.Clear();
            uploadedDomains.Clear();

            foreach (var file in files)
            {
                var definition = new ProtocolDefinition(file, DeviceTypesDatabaseService, ProtocolsDatabaseService, semanticEngine);

                Log.Debug("Starting the validation of protocol in file:{File}", file);

                // Unlike the installed path, one file that fails to load ends the whole upload
                // with false. Files handled before it stay in the uploaded dictionaries, but the
                // lists remain empty.
                if (!definition.TryLoadProtocolDefinitionFromFile(file, semanticEngine))
                {
                    Log.Error("Failed to load protocol definition for file {File}", file);
                    return false;
                }

                if (!uploadedDefinitions.ContainsKey(definition.Id))
                {
                    uploadedDefinitions.Add(definition.Id, definition);
                    uploadedDomains.Add(definition.Id, definition.Domain as Domain);
                }
                else
                {
                    if (!(definition.Protocol.ProtocolDomain is Domain domain) ||
                        !(uploadedDefinitions[definition.Id].Domain is Domain tempDomain))
                    {
                        Log.Error("Could not merge {ProtocolDefinitionId}", definition.Id);
                        continue;
                    }
                    domain = tempDomain.Merge(domain);
                    if (domain is null)
                    {
                        Log.Error("Failed To Merge Domains.");
                        continue;
                    }
                    definition.Protocol.ProtocolDomain = domain;

                    AddOrReplaceDictionaryEntry(uploadedDefinitions, definition, definition.Id);
                    AddOrReplaceDictionaryEntry(uploadedDomains, domain, definition.Id);
                }
            }

            foreach (var definition in uploadedDefinitions.Values)
            {
                Log.Debug("Validating Protocol {DefinitionId}", definition.Id);
                if (!definition.Protocol.ValidateProtocol(definition.SemanticEngine, uploadedDomains[definition.Id]))
                {
                    Log.Debug("Validation of Protocol {DefinitionId} Failed", definition.Id);
                }
                foreach (var id in adapterData.Keys)
                {
                    if (definition.Id == id)
                    {
                        Log.Debug("Adding pa for {DefinitionId}", definition.Id);
                        definition.protocolAdapterXml = adapterData[id];
                    }
                }
            }

            // The protocol list is filled before the union step. It holds the same definition
            // objects, so the union changes are visible through it.
            uploadedProtocolList.AddRange(uploadedDefinitions.Values);

            var unionMap = BuildApiTypeUnionMap(uploadedDefinitions.Values);
            ApplyApiTypeUnion(uploadedDefinitions.Values, unionMap);

            foreach (var definition in uploadedDefinitions.Values)
            {
                // The device list is built only after the union, from each definition's domain.
                uploadedDeviceList.AddRange(definition.Domain.ProtocolDefinition.Devices);
            }

            return true;
        }

        /// <summary>
        /// Reads every *.pa file in filePath when it is an existing folder, else in the folder that
        /// contains it. The result maps each adapter Id to its XML text.
        /// </summary>
        public Dictionary<string, string> GetProtocolAdapterData(string filePath)
        {
            // fileName is used only in the error message below.
            var fileName = Path.GetFileNameWithoutExtension(filePath);
            // A folder path is used as given. For a file path the parent folder is used instead.
            // Example: "/defs/x.def" searches "/defs".
            var directory = Directory.Exists(filePath) ? Path.GetFullPath(filePath) : new FileInfo(filePath).Directory?.FullName;

            if (directory == null)
            {
                Log.Error("Failed to find directory for file:{FileName}", fileName);
            }
            // Only the top level of the folder is searched, because of the default search option.
            var paList = Directory.GetFiles(directory!, "*.pa");
            var adapterData = new Dictionary<string, string>();
            foreach (var file in paList)
            {
                try
                {
                    // The text produced by XDocument, not the raw file content, is what gets
                    // stored and later matched against RestApiPrefix.
                    var fileData = XDocument.Load(file).ToString();
                    // The schema is chosen by the first of these names found anywhere in the text,
                    // tested in this order. A file that contains "RestAPI" anywhere is therefore
                    // always parsed as RestAPI.
                    if (fileData.Contains("RestAPI"))
                    {
                        // The file is deserialized only to read its Id; the stored value is the
                        // XML text.
                        var parserData = (RestAPI)SerializationHelper.Deserialize(fileData, typeof(RestAPI))!;
                        // Add throws on an Id already present. The catch below logs it, so the
                        // first file read with that Id is the one kept.
                        adapterData.Add(parserData.Id, fileData);
                    }
                    else if (fileData.Contains("MqttApi"))
                    {
                        var parserData = (MqttApi)SerializationHelper.Deserialize(fileData, typeof(MqttApi))!;
                        adapterData.Add(((BaseApiDefinitions)parserData).Id, fileData);
                    }
                    else if (fileData.Contains("MqttRpcApi"))
                    {
                        var parserData = (MqttRpcApi)SerializationHelper.Deserialize(fileData, typeof(MqttRpcApi))!;
                        adapterData.Add(((BaseApiDefinitions)parserData).Id, fileData);
                    }
                    else if (fileData.Contains("SnmpApi"))
                    {
                        var parserData = (SnmpApi)SerializationHelper.Deserialize(fileData, typeof(SnmpApi))!;
                        adapterData.Add(((BaseApiDefinitions)parserData).Id, fileData);
                    }
                    else if (fileData.Contains("OnvifApi"))
                    {
                        var parserData = (OnvifApi)SerializationHelper.Deserialize(fileData, typeof(OnvifApi))!;
                        adapterData.Add(((BaseApiDefinitions)parserData).Id, fileData);
                    }
                    else
                    {
                        // Unknown schemas end up in the catch below, like any other failure, and
                        // the file is skipped.
                        throw new Exception("Unknown Schema is found, Failed to load: " + file);
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e, "Failed to load {File}, exception thrown", file);
                }
            }

            return adapterData;
        }

        /// <summary>
        /// Has the same effect as assigning through the indexer: the key ends up holding item
        /// whether or not it existed before.
        /// </summary>
        public void AddOrReplaceDictionaryEntry<T>(Dictionary<string, T> dictionary, T item, string key)
        {
            if (dictionary.ContainsKey(key))
            {
                dictionary.Remove(key);
                dictionary.Add(key, item);
            }
            else
            {
                dictionary.Add(key, item);
            }
        }

        /// <summary>
        /// Keys are definition Ids. Values are converted from each definition's credentialType
        /// through ProtocolCredentialTypeHelper.
        /// </summary>
        public IDictionary<string, ProtocolCredentialType> GetProtocolInternalIdToCredentialTypeMap(bool isUploaded)
        {
            var protocolsPool = GetProtocolDefinitionList(isUploaded);
            return protocolsPool.ToDictionary(x => x.Id, x => ProtocolCredentialTypeHelper.CreateFrom(x.Domain.ProtocolDefinition.credentialType));
        }

        /// <summary>
        /// Builds a fresh list, so callers can loop over it freely. Profiles that are not
        /// ProfileRepresentation are left out of both union steps.
        /// </summary>
        private static List<ProfileRepresentation> GetProfilesSnapshot(IEnumerable<ProtocolDefinition> defs) =>
            [.. defs.SelectMany(d => d.DeviceProfiles).OfType<ProfileRepresentation>()];
        /// <summary>
        /// For each profile Id across all definitions, collects the distinct non-blank API type ids
        /// in ordinal sort order. Example: profile "P" in two definitions with ["b","a"] and ["a","
        /// ","c"] maps to ["a","b","c"].
        /// </summary>
        private static IReadOnlyDictionary<string, IReadOnlyList<string>> BuildApiTypeUnionMap(
            IEnumerable<ProtocolDefinition> defs)
        {
            var profiles = GetProfilesSnapshot(defs);
            var tmpUnionMap = new Dictionary<string, HashSet<string>>(StringComparer.Ordinal);

            foreach (var profile in profiles)
            {
                // A profile whose ids are all blank still gets an entry, holding an empty set.
                if (!tmpUnionMap.TryGetValue(profile.Id, out var set))
                {
                    set = new HashSet<string>(StringComparer.Ordinal);
                    tmpUnionMap[profile.Id] = set;
                }

                foreach (var id in profile.ApiTypeIds)
                {
                    if (string.IsNullOrWhiteSpace(id))
                    {
                        continue;
                    }

                    set.Add(id);
                }
            }

            var finalUnionMap = new Dictionary<string, IReadOnlyList<string>>(tmpUnionMap.Count, StringComparer.Ordinal);
            foreach (var (profileId, apiSet) in tmpUnionMap)
            {
                // Sorting makes the list independent of file load order and of HashSet iteration
                // order.
                finalUnionMap[profileId] = apiSet.OrderBy(s => s, StringComparer.Ordinal).ToList();
            }

            return finalUnionMap;
        }

        /// <summary>
        /// Replaces each profile's ApiTypeIds with the combined list for its Id. An empty combined
        /// list leaves the profile's own list unchanged.
        /// </summary>
        private static void ApplyApiTypeUnion(
            IEnumerable<ProtocolDefinition> defs,
            IReadOnlyDictionary<string, IReadOnlyList<string>> unionMap)
        {
            var profiles = GetProfilesSnapshot(defs);
            foreach (var profile in profiles)
            {
                if (unionMap.TryGetValue(profile.Id, out var list) && list.Count != 0)
                {
                    // Every profile with this Id receives the same list instance from the map.
                    profile.ApiTypeIds = list;
                }
            }
        }

        #endregion
    }
}
