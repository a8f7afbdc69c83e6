/*
 * Loads protocol definition files (*.def) and protocol adapter files (*.pa) from a folder and
 * keeps two parallel sets of results: installed ones from MSParameterInfo.ProtocolBaseDir, and
 * uploaded ones from a caller-given folder. Definitions that share an id are merged by merging
 * their domains. After all files are read, each definition is validated, given its matching
 * adapter XML, and has the ApiTypeIds of same-id device profiles unioned. Only the installed path
 * writes database entries and device views. The getters pick between the two sets with an
 * isUploaded flag, while the id lookups read only the installed dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Extensions.Configuration;
using Serilog;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Protocols;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.DeviceViews;
using Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities;
using Dratavo.Connect.Protocols.Stacks.Onvif.Utilities;
using Dratavo.Connect.Protocols.Stacks.Rest.Utilities;
using Dratavo.Connect.Protocols.Stacks.Snmp.Utilities;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;
using Dratavo.Connect.ProtocolDefinitions.Parser;
using Dratavo.Connect.Protocols.Utilities.PADefinitions;
using Dratavo.Connect.SemanticEngine;
using Device = Dratavo.Connect.ProtocolDefinitions.Parser.Device;
using ProtocolCredentialType = Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities.ProtocolCredentialType;
using ProtocolDefinition = Dratavo.Connect.ManagementServer.Protocols.ProtocolDefinition;

namespace Dratavo.Connect.ManagementServer.Services.ProtocolDefinitions
{
    public class ProtocolDefinitionService : IProtocolDefinitionService
    {
        /// <summary>
        /// The logger context is set to the declaring type, so every log event from here carries
        /// this class as its source.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Matched against the start of stored adapter XML, which comes from XDocument.ToString and
        /// so begins at the root element. The trailing space means the REST root must carry at
        /// least one attribute to match.
        /// </summary>
        private const string RestApiPrefix = "<RestAPI ";

        /// <summary>
        /// Installed definitions keyed by id, holding one entry per id after merging; the entry is
        /// the latest file's definition carrying the merged domain.
        /// </summary>
        private readonly Dictionary<string, ProtocolDefinition> definitions = new Dictionary<string, ProtocolDefinition>();

        /// <summary>
        /// Uploaded counterpart of definitions, cleared at the start of every
        /// LoadProtocolDefinitionFromFile call.
        /// </summary>
        private readonly Dictionary<string, ProtocolDefinition> uploadedDefinitions = new Dictionary<string, ProtocolDefinition>();

        /// <summary>
        /// Devices gathered from each installed definition's domain after its database entries are
        /// created.
        /// </summary>
        private readonly List<Device> installedDeviceList = new List<Device>();

        private readonly List<Device> uploadedDeviceList = new List<Device>();

        /// <summary>
        /// Filled from definitions.Values once all files are merged and validated; entries are
        /// appended, not replaced.
        /// </summary>
        private readonly List<ProtocolDefinition> installedProtocolList = new List<ProtocolDefinition>();

        private readonly List<ProtocolDefinition> uploadedProtocolList = new List<ProtocolDefinition>();

        /// <summary>
        /// Domain per id, passed to ValidateProtocol; after a merge it holds the merged domain
        /// rather than either file's own.
        /// </summary>
        private readonly Dictionary<string, Domain> domains = new Dictionary<string, Domain>();

        private readonly Dictionary<string, Domain> uploadedDomains = new Dictionary<string, Domain>();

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

        private IMsDbContextFactory DbContextFactory { get; }

        private ISemanticEngine SemanticEngine { get; }

        private IProtocolsDatabaseService ProtocolsDatabaseService { get; }

        private IDeviceTypesDatabaseService DeviceTypesDatabaseService { get; }

        private IDeviceViewService DeviceViewService { get; }

        /// <summary>
        /// Reads only the installed dictionary, so uploaded definitions are never found here; on a
        /// miss the out value is null.
        /// </summary>
        public bool TryGetProtocolDefinition(string id, out IProtocolDefinition definition)
        {
            definition = null;

            if (definitions.TryGetValue(id, out var result))
            {
                definition = result;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same lookup as TryGetProtocolDefinition, returning only the definition's FileName.
        /// </summary>
        public bool TryGetProtocolDefinitionFileName(string id, out string filename)
        {
            filename = null;

            if (definitions.TryGetValue(id, out var result))
            {
                filename = result.FileName;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs in three passes: load and merge every file, then validate and attach adapter XML,
        /// then union ApiTypeIds and write database entries. Merging finishes before validation, so
        /// validation sees final domains. If the folder is missing nothing happens, and any
        /// exception outside the per-file try ends the whole run at the outer catch.
        /// </summary>
        public void ProcessProtocolDefinitions()
        {
            try
            {
                if (Directory.Exists(MSParameterInfo.ProtocolBaseDir))
                {
                    var protocolDefinitionFiles = Directory.GetFiles(MSParameterInfo.ProtocolBaseDir, "*.def", SearchOption.TopDirectoryOnly);

                    // A single context is created and shared by every
                    // CreateDatabaseEntriesAndDeviceViews call below.
                    var context = DbContextFactory.CreateNewApplicationDbContext();
                    var protocolAdapterData = GetProtocolAdapterData(MSParameterInfo.ProtocolBaseDir);

                    foreach (var protocolDefinitionFilePath in protocolDefinitionFiles)
                    {
                        // Constructed outside the per-file try, so an exception from the
                        // constructor reaches the outer catch and stops processing of the
                        // remaining files.
                        var protocolDefinition = new ProtocolDefinition(protocolDefinitionFilePath, DeviceTypesDatabaseService, ProtocolsDatabaseService, SemanticEngine);

                        try
                        {
                            Log.Debug("Loading protocol from file:{File}", protocolDefinitionFilePath);

                            if (protocolDefinition.LoadProtocol())
                            {
                                Log.Debug("Loading of protocol:{ProtocolDefinitionName} was successful", protocolDefinition.Name);

                                // The first definition seen for an id is stored unchanged along
                                // with its own domain.
                                if (!definitions.ContainsKey(protocolDefinition.Id))
                                {
                                    definitions.Add(protocolDefinition.Id, protocolDefinition);
                                    domains.Add(protocolDefinition.Id, protocolDefinition.Domain as Domain);
                                }
                                else
                                {
                                    // Two protocol definitions with the same ID, they need to be merged
                                    var newDomain = protocolDefinition.Protocol.ProtocolDomain as Domain;
                                    // The stored domain merges in the new one. With A.def and
                                    // B.def both using id X: A is stored first; on B, A's domain
                                    // merges B's, B's protocol takes the result, and B replaces A
                                    // in both dictionaries.
                                    var orgDomain = definitions[protocolDefinition.Id].Domain as Domain;

                                    if (newDomain == null || orgDomain == null)
                                    {
                                        Log.Error("Could not merge {ProtocolDefinitionId}", protocolDefinition.Id);
                                        // Skipping here leaves the earlier definition and domain
                                        // for this id in place.
                                        continue;
                                    }

                                    // A null result from Merge is treated as a failed merge.
                                    newDomain = orgDomain.Merge(newDomain);

                                    if (newDomain == null)
                                    {
                                        Log.Error("Failed To Merge Domains. Not adding to Database");
                                        continue;
                                    }

                                    // Assigned to the new definition's protocol so later
                                    // validation and database creation use the merged content.
                                    protocolDefinition.Protocol.ProtocolDomain = newDomain;

                                    AddOrReplaceDictionaryEntry(definitions, protocolDefinition, protocolDefinition.Id);

                                    AddOrReplaceDictionaryEntry(domains, newDomain, protocolDefinition.Id);
                                }
                            }
                            else
                            {
                                Log.Debug("Loading of protocol in file:{File} failed - ignoring this protocol", protocolDefinitionFilePath);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex, "Exception loading of protocol in file:{File}.", protocolDefinitionFilePath);
                        }
                    }

                    // Validation runs only after every file is merged, so each definition is
                    // checked against the final domain stored for its id.
                    foreach (var protocolDefinition in definitions.Values)
                    {

                        Log.Debug("Validating Protocol {DefinitionName} {DefinitionId}", protocolDefinition.Name, protocolDefinition.Id);
                        
                        // A failed validation is only logged; the definition still has adapter XML
                        // attached and is written to the database.
                        if (!protocolDefinition.Protocol.ValidateProtocol(protocolDefinition.SemanticEngine, domains[protocolDefinition.Id]))
                        {
                            Log.Debug("Validation of Protocol {DefinitionId} Failed", protocolDefinition.Id);
                        }

                        // Scans every adapter id for an exact match; a definition with no matching
                        // adapter keeps protocolAdapterXml unchanged.
                        foreach (var protocolAdapterDatum in protocolAdapterData.Keys)
                        {
                            if (protocolDefinition.Id == protocolAdapterDatum)
                            {
                                Log.Debug("Adding pa for {DefinitionId}", protocolDefinition.Id);
                                protocolDefinition.protocolAdapterXml = protocolAdapterData[protocolAdapterDatum];
                            }
                        }
                    }

                    Log.Information("Finished Validating Protocols, adding definitions to database");
                    // Built across all definitions at once, because profiles that share an id can
                    // sit in different definitions.
                    var apiTypeUnionMap = BuildApiTypeUnionMap(definitions.Values);
                    ApplyApiTypeUnion(definitions.Values, apiTypeUnionMap);

                    // Appends to the installed list without clearing it first.
                    installedProtocolList.AddRange(definitions.Values);
                    foreach (var protocolDefinition in definitions.Values)
                    {
                        Log.Debug("Adding to DB: def name: {DefName} filename: {DefFileName} id: {DefId}", protocolDefinition.Name, protocolDefinition.FileName, protocolDefinition.Id);
                        protocolDefinition.CreateDatabaseEntriesAndDeviceViews(context, DeviceViewService);
                        // Devices are read from the domain's ProtocolDefinition after database
                        // creation for that definition has run.
                        installedDeviceList.AddRange(protocolDefinition.Domain.ProtocolDefinition.Devices);
                    }

                    Log.Information("Definitions Added to database Succesfully");
                }
            }
            catch (Exception ex)
            {
                // Steps already completed before an exception keep their effect on the
                // dictionaries and lists.
                Log.Error(ex, "Failed to process device profiles.");
            }
        }

        /// <summary>
        /// Returns the stored list instance itself, so later loads change what callers already
        /// hold.
        /// </summary>
        public List<Device> GetProtocolDeviceList(bool isUploaded)
        {
            return isUploaded ? uploadedDeviceList : installedDeviceList;
        }

        public List<ProtocolDefinition> GetProtocolDefinitionList(bool isUploaded = false)
        {
            return isUploaded ? uploadedProtocolList : installedProtocolList;
        }

        /// <summary>
        /// Keeps only definitions whose adapter XML starts with the REST prefix; definitions
        /// without adapter XML are left out, and the rest contribute all their device profiles.
        /// </summary>
        public List<IProfileRepresentation> GetRestApiDeviceProfiles(bool isUploaded)
        {
            return GetProtocolDefinitionList(isUploaded)
                .Where(x => x.protocolAdapterXml != null && x.protocolAdapterXml.StartsWith(RestApiPrefix))
                .SelectMany(x => x.DeviceProfiles)
                .ToList();
        }

        /// <summary>
        /// Mirrors the installed path for an upload folder, using the given semantic engine and
        /// writing nothing to the database. Unlike the installed path, any file that fails to load
        /// makes the whole call return false. Directory.GetFiles throws if the folder is missing,
        /// and that exception is not caught here.
        /// </summary>
        public bool LoadProtocolDefinitionFromFile(string directoryPath, string searchPattern, SearchOption searchOption, ISemanticEngine semanticEngine)
        {
            var protocolDefinitionFiles = Directory.GetFiles(directoryPath, searchPattern, searchOption);

            var protocolAdapterData = GetProtocolAdapterData(directoryPath);

            // Uploaded state is cleared before loading, so a failed upload leaves nothing from an
            // earlier upload behind.
            uploadedDeviceList.Clear();
            uploadedProtocolList.Clear();

            uploadedDefinitions.Clear();
            uploadedDomains.Clear();

            foreach (var protocolDefinitionFilePath in protocolDefinitionFiles)
            {
                var protocolDefinition = new ProtocolDefinition(protocolDefinitionFilePath, DeviceTypesDatabaseService, ProtocolsDatabaseService, semanticEngine);

                Log.Debug("Starting the validation of protocol in file:{File}", protocolDefinitionFilePath);

                if (!protocolDefinition.TryLoadProtocolDefinitionFromFile(protocolDefinitionFilePath, semanticEngine))
                {
                    Log.Error("Failed to load protocol definition for file {File}", protocolDefinitionFilePath);
                    // Returning here leaves earlier files of this call in uploadedDefinitions and
                    // uploadedDomains, while the uploaded lists stay empty because they are filled
                    // only at the end.
                    return false;
                }

                if (!uploadedDefinitions.ContainsKey(protocolDefinition.Id))
                {
                    uploadedDefinitions.Add(protocolDefinition.Id, protocolDefinition);
                    uploadedDomains.Add(protocolDefinition.Id, protocolDefinition.Domain as Domain);
                }
                else
                {
                    // Two protocol definitions with the same ID, they need to be merged
                    var newDomain = protocolDefinition.Protocol.ProtocolDomain as Domain;
                    var orgDomain = uploadedDefinitions[protocolDefinition.Id].Domain as Domain;

                    if (newDomain == null || orgDomain == null)
                    {
                        Log.Error("Could not merge {ProtocolDefinitionId}", protocolDefinition.Id);
                        continue;
                    }

                    newDomain = orgDomain.Merge(newDomain);

                    if (newDomain == null)
                    {
                        Log.Error("Failed To Merge Domains.");
                        continue;
                    }

                    protocolDefinition.Protocol.ProtocolDomain = newDomain;
                    AddOrReplaceDictionaryEntry(uploadedDefinitions, protocolDefinition, protocolDefinition.Id);
                    AddOrReplaceDictionaryEntry(uploadedDomains, newDomain, protocolDefinition.Id);
                }
            }

            foreach (var protocolDefinition in uploadedDefinitions.Values)
            {
                Log.Debug("Validating Protocol {DefinitionId}", protocolDefinition.Id);

                // As in the installed path, a failed validation is only logged and the definition
                // stays in the uploaded set.
                if (!protocolDefinition.Protocol.ValidateProtocol(protocolDefinition.SemanticEngine, uploadedDomains[protocolDefinition.Id]))
                {
                    Log.Debug("Validation of Protocol {DefinitionId} Failed", protocolDefinition.Id);
                }

                foreach (var protocolAdapterDatum in protocolAdapterData.Keys)
                {
                    if (protocolDefinition.Id == protocolAdapterDatum)
                    {
                        Log.Debug("Adding pa for {DefinitionId}", protocolDefinition.Id);
                        protocolDefinition.protocolAdapterXml = protocolAdapterData[protocolAdapterDatum];
                    }
                }
            }

            // The list holds the same definition objects that ApplyApiTypeUnion updates next, so
            // it sees the unioned profiles.
            uploadedProtocolList.AddRange(uploadedDefinitions.Values);

            var apiTypeUnionMap = BuildApiTypeUnionMap(uploadedDefinitions.Values);
            ApplyApiTypeUnion(uploadedDefinitions.Values, apiTypeUnionMap);

            foreach (var protocolDefinition in uploadedDefinitions.Values)
            {
                uploadedDeviceList.AddRange(protocolDefinition.Domain.ProtocolDefinition.Devices);
            }

            return true;
        }

        /// <summary>
        /// Loads every protocol adapter file (.pa extension) found in the directory of the given path
        /// and maps each adapter id to the adapter's XML.
        /// </summary>
        /// <param name="filePath">The path whose directory is searched for protocol adapter files</param>
        /// <returns>The protocol adapter XML keyed by adapter id</returns>
        public Dictionary<string, string> GetProtocolAdapterData(string filePath)
        {
            // Used only in the error log message below.
            var filename = Path.GetFileNameWithoutExtension(filePath);
            // An existing folder is searched as given; otherwise FileInfo.Directory gives the folder
            // that contains the given path. A path without a parent yields null.
            var directoryPath = Directory.Exists(filePath) ? Path.GetFullPath(filePath) : new FileInfo(filePath).Directory?.FullName;

            // Only logs; execution continues, and Directory.GetFiles then throws
            // ArgumentNullException for the null path, which reaches the caller.
            if (directoryPath == null)
            {
                Log.Error("Failed to find directory for file:{FileName}", filename);
            }

            // Searches the top level of the folder only.
            var protocolAdapterFiles = Directory.GetFiles(directoryPath, "*.pa");

            var protocolAdapter = new Dictionary<string, string>();

            foreach (var protocolAdapterFile in protocolAdapterFiles)
            {
                try
                {
                    // The document is loaded and turned back into text so the root type can be
                    // chosen by string checks and the text stored for later prefix checks.
                    var doc = XDocument.Load(protocolAdapterFile);

                    var protocolAdapterInnerXml = doc.ToString();

                    // Different PA have a different root element. We have to check for all in this case.
                    if (protocolAdapterInnerXml.Contains("RestAPI"))
                    {
                        // The first matching name wins, and the check looks at the whole document
                        // text, so a name appearing anywhere, even in an attribute value, selects
                        // that type.
                        var deserializedPa = (RestAPI)SerializationHelper.Deserialize(protocolAdapterInnerXml, typeof(RestAPI));
                        // Dictionary.Add throws on a duplicate adapter id; the catch logs it, so
                        // the first file with an id is kept and later ones are skipped.
                        protocolAdapter.Add(deserializedPa.Id, protocolAdapterInnerXml);
                    }
                    else if (protocolAdapterInnerXml.Contains("MqttApi"))
                    {
                        var deserializedPa = (MqttApi)SerializationHelper.Deserialize(protocolAdapterInnerXml, typeof(MqttApi));
                        protocolAdapter.Add(deserializedPa.Id, protocolAdapterInnerXml);
                    }
                    else if (protocolAdapterInnerXml.Contains("MqttRpcApi"))
                    {
                        var deserializedPa = (MqttRpcApi)SerializationHelper.Deserialize(protocolAdapterInnerXml, typeof(MqttRpcApi));
                        protocolAdapter.Add(deserializedPa.Id, protocolAdapterInnerXml);
                    }
                    else if (protocolAdapterInnerXml.Contains("SnmpApi"))
                    {
                        var deserializedPa = (SnmpApi)SerializationHelper.Deserialize(protocolAdapterInnerXml, typeof(SnmpApi));
                        protocolAdapter.Add(deserializedPa.Id, protocolAdapterInnerXml);
                    }
                    else if (protocolAdapterInnerXml.Contains("OnvifApi"))
                    {
                        var deserializedPa = (OnvifApi)SerializationHelper.Deserialize(protocolAdapterInnerXml, typeof(OnvifApi));
                        protocolAdapter.Add(deserializedPa.Id, protocolAdapterInnerXml);
                    }
                    else
                    {
                        // Thrown only to reach the catch below, which logs it like any other load
                        // failure.
                        throw new Exception($"Unknown Schema is found, Failed to load: {protocolAdapterFile}");
                    }
                }
                catch (Exception ex)
                {
                    // One bad adapter file is logged and skipped without stopping the others.
                    Log.Error(ex, "Failed to load {File}, exception thrown", protocolAdapterFile);
                }
            }

            return protocolAdapter;
        }

        /// <summary>
        /// Gives the same result as assigning through the indexer: the key ends up mapped to item
        /// whether or not it was there before. A null key makes the dictionary throw.
        /// </summary>
        public void AddOrReplaceDictionaryEntry<T>(Dictionary<string, T> dictionary, T item, string key)
        {
            if (dictionary.ContainsKey(key))
            {
                dictionary.Remove(key);
                dictionary.Add(key, item);
                return;
            }
            dictionary.Add(key, item);
        }
        /// <summary>
        /// Converts each definition's credentialType through ProtocolCredentialTypeHelper;
        /// ToDictionary throws ArgumentException if two definitions in the list share an id.
        /// </summary>
        public IDictionary<string, ProtocolCredentialType> GetProtocolInternalIdToCredentialTypeMap(bool isUploaded)
        {
            return GetProtocolDefinitionList(isUploaded).ToDictionary(x => x.Id, x => ProtocolCredentialTypeHelper.CreateFrom(x.Domain.ProtocolDefinition.credentialType));
        }

        /// <summary>
        /// Only ProfileRepresentation instances are taken; other IProfileRepresentation
        /// implementations are ignored. ToList fixes the set before profiles are read or changed.
        /// </summary>
        private static List<ProfileRepresentation> GetProfilesSnapshot(IEnumerable<ProtocolDefinition> defs) =>
            defs.SelectMany(d => d.DeviceProfiles)
                .OfType<ProfileRepresentation>()
                .ToList();

        /// <summary>
        /// Returns ProfileId to the union of ApiTypeIds found across all profiles that share that ProfileId.
        /// </summary>
        private static IReadOnlyDictionary<string, List<string>> BuildApiTypeUnionMap(IEnumerable<ProtocolDefinition> defs)
        {
            // Example: profile P in one definition with ["b","a"] and P in another with ["a","c","
            // "] gives P mapped to ["a","b","c"].
            var profiles = GetProfilesSnapshot(defs);

            // Ordinal comparison makes ids and ApiTypeIds case-sensitive, so "A" and "a" stay
            // distinct.
            var union = new Dictionary<string, HashSet<string>>(StringComparer.Ordinal);

            foreach (var profile in profiles)
            {
            // Every profile id gets an entry, even one whose ApiTypeIds add nothing, in which case
            // it maps to an empty list.
            if (!union.TryGetValue(profile.Id, out var set))
            {
                set = new HashSet<string>(StringComparer.Ordinal);
                union[profile.Id] = set;
            }

            foreach (var ati in profile.ApiTypeIds)
            {
                // Null, empty and whitespace-only ids are dropped from the union.
                if (!string.IsNullOrWhiteSpace(ati))
                {
                    set.Add(ati);
                }
            }
            }

            var projected = new Dictionary<string, List<string>>(union.Count, StringComparer.Ordinal);
            // Sorting gives each id the same list order no matter which profile or file was read
            // first.
            foreach (var (id, set) in union)
            {
            // Stable order: Ordinal sort
            projected[id] = set.OrderBy(s => s, StringComparer.Ordinal).ToList();
            }

            return projected;
        }

        /// <summary>
        /// Assigns the union to every profile that shares the same ProfileId.
        /// </summary>
        private static void ApplyApiTypeUnion(IEnumerable<ProtocolDefinition> defs, IReadOnlyDictionary<string, List<string>> unionMap)
        {
            var profiles = GetProfilesSnapshot(defs);

            foreach (var profile in profiles)
            {
                // An empty union leaves the profile's existing ApiTypeIds unchanged.
                if (unionMap.TryGetValue(profile.Id, out var list) && list.Count > 0)
                {
                    // All profiles sharing an id receive the same List instance, so a change made
                    // through one profile shows in the others.
                    profile.ApiTypeIds = list;
                }
            }
        }
    }
}
