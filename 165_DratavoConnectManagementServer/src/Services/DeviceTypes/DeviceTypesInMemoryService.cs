/*
 * Holds an in-memory tree of device types built from the application database, along with each
 * type's parsed device profile, its stored-property profile, a flat lookup of every known property
 * by id, and an index from semantic type to property ids. LoadDeviceTypesFromDatabase must run
 * before anything else. It fills all of these maps, adds one virtual abstract node per OEM group,
 * links every node to its nearest visible ancestor, records ancestor sets, copies stored
 * properties down to descendants and adds synthetic properties. The stored-property add, update
 * and delete methods first call the database service and then patch the maps under the write lock,
 * while queries take the read lock. Most lookups go through DeviceTypeNodes, which narrows the
 * tree to the current user's root device types when the user has any.
 */
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.SemanticEngine.Parser;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.Common.Definitions.ParsingUtilities;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.Services.Database;
using System.Collections;
using System.Collections.Concurrent;
using System.Linq.Expressions;
using Dratavo.Connect.Common.Extensions;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Dratavo.Connect.SemanticEngine.Models.Data;
using ExtensionMethods;
using MsDbContext = Dratavo.Connect.ManagementServer.Database.ApplicationDbContext;
using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;
using Enum = Dratavo.Connect.ProtocolDefinitions.Models.Data.Enum;

namespace Dratavo.Connect.ManagementServer.Services.DeviceTypes;

/// <summary>
/// One instance holds all state, so every map below is shared by all its callers. Most public
/// methods read or change the maps inside a read or write section of ReaderWriterLock. The private
/// helpers that are called while the write lock is held take no lock of their own.
/// </summary>
public class DeviceTypesInMemoryService : IDeviceTypesInMemoryService, IDevicePropertyTypeResolver
{
    /// <summary>
    /// The logger is tagged with the declaring type, which is found through reflection, so log
    /// entries carry this class as their source context.
    /// </summary>
    private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);

    /// <summary>
    /// Set at the end of LoadDeviceTypesFromDatabase to the id of the parentless type, or to 1 when
    /// no such type exists. Group-level stored properties are written against this id, and
    /// FindByIdOrGetDefaultRoot uses it when no id is given.
    /// </summary>
    private int rootDeviceTypeId;
    /// <summary>
    /// With NoRecursion, a thread that already holds this lock cannot enter it again. A locking
    /// public method therefore must not call another locking method from inside its own lock
    /// section; DeleteStoredPropertiesFromDbAndMemoryAsync calls GetDerivedTypeIds before it takes
    /// the write lock for this reason.
    /// </summary>
    private readonly ReaderWriterLockSlim ReaderWriterLock = new(LockRecursionPolicy.NoRecursion);
    /// <summary>
    /// Every non-hidden device type node plus the virtual OEM group nodes, keyed by type id. Types
    /// whose profile sets Hide are never added here, although their profiles still go into
    /// deviceTypeProfiles.
    /// </summary>
    private readonly Dictionary<int, ITreeNode<DeviceType, int>> deviceTypeNodeSource = new();
    /// <summary>
    /// For each node id, a set holding the node's own id plus each ancestor id reached by following
    /// ParentId through the tree. FilteredDictionary checks this set against the user's root ids.
    /// </summary>
    private readonly Dictionary<int, HashSet<int>> deviceTypeAncestors = new();
    /// <summary>
    /// The parsed DeviceJsonProfile of every loaded type, hidden ones included. Virtual OEM group
    /// nodes all point to the one shared empty VirtualOemGroupDeviceProfile.
    /// </summary>
    private readonly Dictionary<int, ProfileRepresentation> deviceTypeProfiles = new();
    /// <summary>
    /// After loading, each type's entry holds its own stored properties and actions plus those
    /// copied from its ancestors, with the copies marked IsInherited. The entity's
    /// StoredPropertyJsonProfile is kept as the serialized form of the same data.
    /// </summary>
    private readonly Dictionary<int, ProfileRepresentation> deviceStoredPropertyProfiles = new();
    /// <summary>
    /// A flat id-to-property lookup filled from device profiles, then stored-property profiles,
    /// then synthetic properties. A later write for the same id replaces the earlier one, so stored
    /// and synthetic definitions win over device-profile ones.
    /// </summary>
    private readonly Dictionary<string, ProfileProperty> deviceProfileProperties = new();
    /// <summary>
    /// Filled once per load by BuildSyntheticProperties, keyed by synthetic property id; ids whose
    /// mapper case returns null are absent.
    /// </summary>
    private readonly Dictionary<string, ProfileProperty> syntheticProfileProperties = new();
    /// <summary>
    /// Rebuilt from scratch by PopulateSemanticTypeToPropertyIdMap. For each semantic type other
    /// than None, it lists the distinct property ids carrying that type in the device profiles of
    /// the types in deviceTypeIdsHasSemanticProperty.
    /// </summary>
    private readonly ConcurrentDictionary<DataPointSemanticType, List<string>> semanticTypeToPropertyIdMap = new();
    /// <summary>
    /// Ids of types whose device profile, not stored profile, has at least one property with a
    /// SemanticType other than None. It is filled only while loading.
    /// </summary>
    private readonly HashSet<int> deviceTypeIdsHasSemanticProperty = [];

    /// <summary>
    /// Property types that TryGetPropertyByDeviceTypeIdAndPropertyId reports as not found when its
    /// validatePropertyTypes argument is true.
    /// </summary>
    private readonly List<PropertyType> NotAllowedPropertyTypes = [PropertyType.Complex, PropertyType.ListOfComplexType, PropertyType.Tree, PropertyType.WorkspaceUIFormat, PropertyType.WorkspaceStorageEntitySource];
    /// <summary>
    /// Replaced on each load. Maps a device type id to the ProtocolId of the first
    /// ProtocolToDeviceType row for that type, so each type maps to exactly one protocol id.
    /// </summary>
    private Dictionary<int, int> deviceTypeIdToProtocolId = new();

    /// <summary>
    /// Only stores the injected services; no data is read until LoadDeviceTypesFromDatabase is
    /// called.
    /// </summary>
    public DeviceTypesInMemoryService(IMsDbContextFactory factory, ITranslationService translationService, IDeviceTypesDatabaseService deviceTypesDatabaseService, IExecutionContextService executionContextService)
    {
        DbContextFactory = factory;
        TranslationService = translationService;
        DeviceTypesDatabaseService = deviceTypesDatabaseService;
        ExecutionContextService = executionContextService;
    }

    #region Dependency Injection

    private IMsDbContextFactory DbContextFactory { get; }

    private ITranslationService TranslationService { get; }

    private IDeviceTypesDatabaseService DeviceTypesDatabaseService { get; }

    private IExecutionContextService ExecutionContextService { get; }

    #endregion

    /// <summary>
    /// Returns the unfiltered map when the service, the execution context or the user is missing,
    /// or when the user has no root device type ids. Otherwise each access builds a new
    /// FilteredDictionary, so its lazy cache lasts only as long as the caller keeps that instance.
    /// Example: for a user with roots [5], only nodes whose ancestor set contains 5 are visible,
    /// plus OEM group nodes that have a visible child.
    /// </summary>
    private IReadOnlyDictionary<int, ITreeNode<DeviceType, int>> DeviceTypeNodes
    {
        get
        {
            IReadOnlyList<int> roots = ExecutionContextService?.ExecutionContext?.User?.RootDeviceTypeIds ?? [];
            if (roots.Count == 0)
            {
                return deviceTypeNodeSource;
            }
            return new FilteredDictionary(deviceTypeNodeSource, deviceTypeAncestors, roots);
        }
    }

    /// <summary>
    /// Builds all in-memory state from one database context in three passes over the types. The
    /// first pass parses profiles and creates nodes and OEM groups, the second links parents and
    /// ancestor sets, and the third copies stored properties down the tree. It then adds synthetic
    /// properties, checks OEM group sizes and builds the semantic index. An empty DeviceTypes table
    /// makes Max throw InvalidOperationException.
    /// </summary>
    public void LoadDeviceTypesFromDatabase()
    {
        MsDbContext databaseContext = DbContextFactory.CreateNewApplicationDbContext();
        List<DeviceType> deviceTypes = [.. databaseContext.DeviceTypes.AsNoTracking()];
        List<string> createdOems = [];
        // Virtual OEM group nodes get ids above every real id. The first group gets max + 1, and
        // maxDeviceTypeId is then raised by one, so with a maximum of 40 the groups get 41, 42 and
        // so on.
        int maxDeviceTypeId = deviceTypes.Select(x => x.Id).Max();
        // Keeps each type's raw stored-property JSON, hidden types included, for the inheritance
        // pass. That pass rewrites StoredPropertyJsonProfile on the entities, so the original text
        // must be saved first.
        Dictionary<int, string> deviceTypeIdToProfileCache = [];
        // Grouping by DeviceTypeId and taking First keeps one protocol per type when several rows
        // link the same type.
        deviceTypeIdToProtocolId = databaseContext.ProtocolToDeviceType.GroupBy(x => x.DeviceTypeId).ToDictionary(grp => grp.Key, grp => grp.First().ProtocolId);
        // Keyed by InternalId because SupportedProtocols entries in a profile name their protocol
        // by internal id; matching entries get their Name and ProtocolId filled in below.
        // Duplicate InternalIds would make ToDictionary throw.
        Dictionary<string, ProtocolDefinition> protocolDefinitionsByInternalId = databaseContext.ProtocolDefinitions?.ToDictionary(pd => pd.InternalId, pd => pd) ?? [];
        int? rootTypeId = null;
        foreach (DeviceType deviceType in deviceTypes)
        {
            // A second parentless type is only logged. rootTypeId is overwritten each time, so the
            // last parentless type in load order becomes the root.
            if (deviceType.ParentId is null)
            {
                if (rootTypeId.HasValue)
                {
                    Log.Error("There should be only one root device type, but at least two were found: {RootTypeId}, {DeviceTypeId}", rootTypeId, deviceType.Id);
                }
                rootTypeId = deviceType.Id;
            }
            bool hasSemanticTypeProperty = false;
            TreeNode<DeviceType, int> deviceTypeNode = new(deviceType);
            // Each type's DeviceJsonProfile is deserialized here without a null check.
            ProfileRepresentation deviceProfile = ProfileRepresentation.Deserialize(deviceType.DeviceJsonProfile!);
            foreach (SupportedProtocolDataType supportedProtocol in deviceProfile.SupportedProtocols ?? [])
            {
                if (protocolDefinitionsByInternalId.TryGetValue(supportedProtocol.ProtocolInternalId, out ProtocolDefinition protocolDefinition))
                {
                    supportedProtocol.Name = protocolDefinition.Name;
                    supportedProtocol.ProtocolId = protocolDefinition.Id;
                }
            }
            // The profile's protocol list and the IsAgent and IsLinkedPrinter flags are copied
            // onto the entity, so callers that only hold a DeviceType can read them. The JSON
            // itself is cleared from every entity at the end of the load.
            deviceType.SupportedProtocols = deviceProfile.SupportedProtocols ?? [];
            deviceType.IsAgent = deviceProfile.IsAgent;
            deviceType.IsLinkedPrinter = deviceProfile.IsLinkedPrinter;

            // Add throws on a repeated id, so each type id must appear once in the table. This
            // runs for hidden types as well, which keeps their profiles available to
            // GetRealParentId and to hidden-ancestor walks.
            deviceTypeProfiles.Add(deviceType.Id, deviceProfile);
            deviceTypeIdToProfileCache.Add(deviceType.Id, deviceType.StoredPropertyJsonProfile!);
            // A missing stored-property JSON gives an empty profile, so each type that passes the
            // profile check gets an entry in deviceStoredPropertyProfiles.
            ProfileRepresentation storedPropertyProfile = deviceType.StoredPropertyJsonProfile == null ? new ProfileRepresentation() : ProfileRepresentation.Deserialize(deviceType.StoredPropertyJsonProfile);
            if (deviceProfile is not null)
            {
                foreach (KeyValuePair<string, ProfileProperty> profileProperty in deviceProfile.Properties)
                {
                    // Indexer assignment means a property id defined by several types keeps the
                    // definition from the last type loaded.
                    deviceProfileProperties[profileProperty.Key] = profileProperty.Value;
                    // Only device-profile properties decide membership in
                    // deviceTypeIdsHasSemanticProperty; stored properties below are not checked.
                    if (!hasSemanticTypeProperty && profileProperty.Value.SemanticType != DataPointSemanticType.None)
                    {
                        hasSemanticTypeProperty = true;
                    }
                }
                if (storedPropertyProfile is not null)
                {
                    deviceStoredPropertyProfiles.Add(deviceType.Id, storedPropertyProfile);
                    foreach (KeyValuePair<string, ProfileProperty> profileProperty in storedPropertyProfile.Properties)
                    {
                        // Stored properties are written into the flat map after the device
                        // properties of the same type, so a stored property replaces a device
                        // property that has the same id.
                        deviceProfileProperties[profileProperty.Key] = profileProperty.Value;
                    }
                }
                if (hasSemanticTypeProperty)
                {
                    deviceTypeIdsHasSemanticProperty.Add(deviceType.Id);
                }
            }
            else
            {
                Log.Warning("Null device profile for device type {DeviceTypeId}", deviceType.Id);
                continue;
            }

            // The first type seen with a given OemGroup creates the group's virtual node. Later
            // types in the same group reuse it and are attached to it in the linking pass, which
            // finds the node by InternalId.
            if (!string.IsNullOrEmpty(deviceProfile.OemGroup))
            {
                //creates a virtual root device that will be the parent of other OEM device types
                if (!createdOems.Contains(deviceProfile.OemGroup))
                {
                    (DeviceType virtualDeviceType, ProfileRepresentation virtualDeviceProfile, ProfileRepresentation virtualStoredPropertyProfile) = InsertOemGroupDeviceType(deviceProfile, maxDeviceTypeId, deviceTypes, deviceType);
                    // The virtual node enters the tree at once. InsertOemGroupDeviceType has
                    // already set its ParentId to the nearest non-hidden ancestor of the type that
                    // triggered it.
                    deviceTypeNodeSource.Add(virtualDeviceType.Id, new TreeNode<DeviceType, int>(virtualDeviceType));
                    createdOems.Add(deviceProfile.OemGroup);
                    deviceTypeProfiles[virtualDeviceType.Id] = virtualDeviceProfile;
                    deviceStoredPropertyProfiles[virtualDeviceType.Id] = virtualStoredPropertyProfile;
                    maxDeviceTypeId++;
                }
            }

            // Hidden types stay out of the tree. Their children are attached to the nearest
            // visible ancestor in the linking pass.
            if (!deviceProfile.Hide)
            {
                deviceTypeNodeSource.Add(deviceType.Id, deviceTypeNode);
            }
        }

        if (!rootTypeId.HasValue)
        {
            Log.Error("Could not find a root device type");
        }

        // Falls back to id 1 when no parentless type exists. The same id is passed to the database
        // service so both services agree on the root.
        rootDeviceTypeId = rootTypeId ?? 1;
        DeviceTypesDatabaseService.SetRootDeviceTypeId(rootDeviceTypeId);

        // Second pass: attach each node to its parent and build its ancestor set. The order of
        // deviceTypeNodeSource.Values decides which nodes are linked first.
        foreach (ITreeNode<DeviceType, int> node in deviceTypeNodeSource.Values)
        {
            ITreeNode<DeviceType, int> parentNode = null;
            // A parent that is itself in the tree is linked directly. A ParentId that points at a
            // hidden type fails this lookup and is handled below.
            if (node.Entity.ParentId.HasValue && deviceTypeNodeSource.TryGetValue(node.Entity.ParentId.Value, out parentNode))
            {
                parentNode.AddChild(node);
                node.Entity.ParentId = parentNode.Id;
            }
            if (node.Entity.ParentId.HasValue)
            {
                if (deviceTypeProfiles.TryGetValue(node.Entity.Id, out ProfileRepresentation profile))
                {
                    // The OEM group node is found by InternalId because InsertOemGroupDeviceType
                    // sets the virtual type's InternalId to the group name.
                    DeviceType oemParentType = string.IsNullOrEmpty(profile.OemGroup) ? null : deviceTypeNodeSource.Values.FirstOrDefault(x => x.Entity.InternalId == profile.OemGroup).Entity;
                    if (oemParentType is not null && deviceTypeNodeSource.TryGetValue(oemParentType.Id, out parentNode))
                    {
                        //depending on the order of device types, the parent can be either an oem group, or a regular device type that is the parent of an oem group
                        //we have to check the original parent id of the child node in the list (not the node itself), because when we add the node as a child of the parent, the parent id changes
                        int? parentId = GetRealParentId(node.Entity.ParentId, deviceTypes);
                        // The type's nearest non-hidden ancestor in the raw data must be the OEM
                        // node's parent. When members of one OEM group sit under different visible
                        // parents, loading stops with an exception.
                        if (parentId != parentNode.Entity.ParentId)
                        {
                            Log.Error("The deviceType {EntityInternalId} has different common parent and OEM group parent", node.Entity.InternalId);
                            throw new Exception("The deviceType " + node.Entity.InternalId + " has different common parent and OEM group parent");
                        }
                        parentNode.AddChild(node);
                        node.Entity.ParentId = parentNode.Id;
                    }
                    else
                    {
                        // Climbs ParentId through the raw type list until it reaches a type that
                        // is in the tree. Example: for C whose parent is hidden B whose parent is
                        // A, C is attached to A and its ParentId becomes A's id.
                        int parent1 = node.Entity.ParentId.Value;
                        while (!deviceTypeNodeSource.TryGetValue(parent1, out parentNode))
                        {
                            parent1 = deviceTypes.First(x => x.Id == parent1).ParentId.Value;
                        }
                        parentNode.AddChild(node);
                        node.Entity.ParentId = parentNode.Id;
                    }
                }
            }
            // The walk adds the node's own id first and stops at the first ParentId that is not a
            // tree key. Example: D under C under A gives {D, C, A}, so a user root of D, C or A
            // makes D visible.
            ITreeNode<DeviceType, int> n = node;
            if (!deviceTypeAncestors.TryGetValue(node.Id, out HashSet<int> ancestorIds))
            {
                ancestorIds = [];
                deviceTypeAncestors.Add(node.Id, ancestorIds);
            }
            while (n is not null)
            {
                ancestorIds.Add(n.Id);
                n = n.Entity.ParentId != null && deviceTypeNodeSource.TryGetValue(n.Entity.ParentId.Value, out ITreeNode<DeviceType, int> child) ? child : null;
            }
        }

        // Third pass: every node with non-null raw stored-property JSON pushes its properties and
        // actions into each node returned by GetAllChildNodes. TryAdd keeps an entry the
        // descendant already has, and IsInherited is then set on whatever entry is under that key.
        foreach (ITreeNode<DeviceType, int> node in deviceTypeNodeSource.Values)
        {
            if (deviceTypeIdToProfileCache.ContainsKey(node.Entity.Id) && deviceTypeIdToProfileCache[node.Entity.Id] is not null)
            {
                IEnumerable<ITreeNode<DeviceType, int>> children = TreeNode<DeviceType, int>.GetAllChildNodes(node);
                if (children is not null)
                {
                    foreach (ITreeNode<DeviceType, int> treeNode in children)
                    {
                        // The ancestor JSON is deserialized again for each descendant, so every
                        // descendant gets its own objects. Setting IsInherited therefore does not
                        // touch the ancestor's entries or another descendant's.
                        ProfileRepresentation profile = ProfileRepresentation.Deserialize(deviceTypeIdToProfileCache[node.Entity.Id]);
                        // Starts from the descendant's current JSON, which earlier iterations may
                        // already have rewritten, so a descendant collects entries from every
                        // ancestor processed before it.
                        ProfileRepresentation treeNodeSerialized = treeNode.Entity.StoredPropertyJsonProfile == null ? new ProfileRepresentation() : ProfileRepresentation.Deserialize(treeNode.Entity.StoredPropertyJsonProfile);
                        foreach (KeyValuePair<string, ProfileProperty> item in profile.Properties)
                        {
                            treeNodeSerialized.Properties.TryAdd(item.Key, item.Value);
                            treeNodeSerialized.Properties[item.Key].IsInherited = true;
                        }
                        foreach (KeyValuePair<string, Action> item in profile.Actions)
                        {
                            treeNodeSerialized.Actions.TryAdd(item.Key, item.Value);
                            treeNodeSerialized.Actions[item.Key].IsInherited = true;
                        }
                        // The map and the entity JSON are updated together so both keep describing
                        // the same merged profile.
                        deviceStoredPropertyProfiles[treeNode.Entity.Id] = treeNodeSerialized;
                        treeNode.Entity.StoredPropertyJsonProfile = ProfileRepresentation.Serialize(treeNodeSerialized);
                    }
                }
            }
        }

        // Synthetic properties are added after all profiles, so they replace any device or stored
        // property with the same id in deviceProfileProperties.
        BuildSyntheticProperties(protocolDefinitionsByInternalId);
        // The context was created without a using block and is disposed here, after its last
        // query.
        databaseContext.Dispose();
        // Runs only after the tree is linked, because it counts each OEM group's non-abstract
        // descendants through the tree.
        CheckOemGroupCount(createdOems);
        PopulateSemanticTypeToPropertyIdMap();

        // Clears DeviceJsonProfile on every node's entity; later code reads the parsed form from
        // deviceTypeProfiles.
        foreach (KeyValuePair<int, ITreeNode<DeviceType, int>> node in deviceTypeNodeSource)
        {
            node.Value.Entity.DeviceJsonProfile = null;
        }
    }

    /// <summary>
    /// Creates the abstract virtual type for the group named in deviceProfile.OemGroup with id
    /// maxId + 1, using the group name as both InternalId and Name. Its stored-property profile
    /// comes from the triggering type's ancestors, and its device profile is the shared empty one.
    /// Returns the type and both profiles for the caller to register.
    /// </summary>
    private (DeviceType, ProfileRepresentation, ProfileRepresentation) InsertOemGroupDeviceType(ProfileRepresentation deviceProfile, int maxId, List<DeviceType> deviceTypes, DeviceType deviceType)
    {
        DeviceType oemGroupDeviceType = new()
        {
            InternalId = deviceProfile.OemGroup,
            Name = deviceProfile.OemGroup,
            IsAbstract = true,
            Id = maxId + 1,
            OemGroup = true
        };
        // Besides building the stored profile, this call sets oemGroupDeviceType.ParentId to the
        // first non-hidden ancestor of the triggering type.
        ProfileRepresentation storedPropertyProfile = BuildOemGroupDeviceTypeStoredPropertyProfileAndSetParent(deviceTypes, deviceType, ref oemGroupDeviceType);
        oemGroupDeviceType.StoredPropertyJsonProfile = ProfileRepresentation.Serialize(storedPropertyProfile);
        oemGroupDeviceType.DeviceJsonProfile = VirtualOemGroupDeviceProfileJson;
        return (oemGroupDeviceType, VirtualOemGroupDeviceProfile, storedPropertyProfile);
    }

    /// <summary>
    /// Starts at the triggering type's direct parent and merges its stored properties. While the
    /// current ancestor's device profile has Hide set, it steps one level up and merges that
    /// ancestor's stored properties too, and the first non-hidden ancestor becomes the group's
    /// parent. Example: T under hidden H under P merges H and then P, and sets ParentId to P.
    /// </summary>
    private ProfileRepresentation BuildOemGroupDeviceTypeStoredPropertyProfileAndSetParent(IEnumerable<DeviceType> deviceTypes, DeviceType deviceType, ref DeviceType oemGroupDeviceType)
    {
        // First throws when the triggering type has no parent in the list, so a type that starts
        // an OEM group must have a parent.
        DeviceType deviceTypeParent = deviceTypes.First(x => x.Id == deviceType.ParentId);
        ProfileRepresentation mergedProfileProperties = new();
        ProfileRepresentation profileRepresentation = ProfileRepresentation.Deserialize(deviceTypeParent.DeviceJsonProfile);
        if (deviceTypeParent.StoredPropertyJsonProfile is not null)
        {
            ProfileRepresentation childOemGroupStoredProperties = ProfileRepresentation.Deserialize(deviceTypeParent.StoredPropertyJsonProfile);
            mergedProfileProperties = MergeStoredProfileProperty(mergedProfileProperties, childOemGroupStoredProperties);
        }
        while (profileRepresentation.Hide)
        {
            deviceTypeParent = deviceTypes.FirstOrDefault(x => x.Id == deviceTypeParent.ParentId);
            profileRepresentation = ProfileRepresentation.Deserialize(deviceTypeParent.DeviceJsonProfile);
            if (deviceTypeParent.StoredPropertyJsonProfile is not null)
            {
                ProfileRepresentation retypeOrParentStoredProperties = ProfileRepresentation.Deserialize(deviceTypeParent.StoredPropertyJsonProfile);
                mergedProfileProperties = MergeStoredProfileProperty(mergedProfileProperties, retypeOrParentStoredProperties);
                foreach (KeyValuePair<string, ProfileProperty> profileProperty in retypeOrParentStoredProperties.Properties)
                {
                    mergedProfileProperties.Properties.TryAdd(profileProperty.Key, profileProperty.Value);
                }
            }
        }
        oemGroupDeviceType.ParentId = deviceTypeParent.Id;
        return mergedProfileProperties;
    }

    /// <summary>
    /// Each virtual OEM group node must have at least two non-abstract derived types, or loading
    /// stops with an exception. Example: a group with one concrete member gives a count of 1 and
    /// throws. The node is found by Name, which equals the group name.
    /// </summary>
    private void CheckOemGroupCount(List<string> oemGroupDeviceNames)
    {
        foreach (string oemGroupDeviceName in oemGroupDeviceNames)
        {
            int virtualId = deviceTypeNodeSource.Values.First(x => x.Entity.Name == oemGroupDeviceName).Id;
            List<int> oemGroupChildren = GetDerivedTypeIds(virtualId, true);
            if (oemGroupChildren.Count <= 1)
            {
                Log.Error("Oem group {OemGroupDeviceName} has 1 or fewer children", oemGroupDeviceName);
                throw new Exception("OEM Group with 1 or fewer children detected");
            }
        }
    }

    /// <summary>
    /// Adds mergeWith's properties and actions into toMergeInto and returns that same instance,
    /// which is changed in place.
    /// </summary>
    public ProfileRepresentation MergeStoredProfileProperty(ProfileRepresentation toMergeInto, ProfileRepresentation mergeWith)
    {
        toMergeInto.Properties.AddRange(mergeWith.Properties);
        toMergeInto.Actions.AddRange(mergeWith.Actions);
        return toMergeInto;
    }

    /// <summary>
    /// Returns the Properties dictionary that is held in the cache itself, not a copy, so callers
    /// see later changes. Returns null for a null id or an id with no stored-property profile.
    /// </summary>
    public Dictionary<string, ProfileProperty> FindStoredPropertiesByDeviceTypeId(int? deviceTypeId)
    {
        ReaderWriterLock.EnterReadLock();
        try
        {
            if (deviceTypeId.HasValue && deviceStoredPropertyProfiles.TryGetValue(deviceTypeId.Value, out ProfileRepresentation profileRepresentation))
            {
                return profileRepresentation.Properties;
            }
            return null;
        }
        finally
        {
            ReaderWriterLock.ExitReadLock();
        }
    }

    /// <summary>
    /// Deletes in the database first and then in memory. Because loading copied each stored
    /// property into the descendants of its assigned types, every assigned type is widened to its
    /// derived types before the in-memory removal.
    /// </summary>
    public async Task DeleteStoredPropertiesFromDbAndMemoryAsync(MsDbContext dbContext, Dictionary<string, IEnumerable<int>> storedPropertyIdToDeviceTypeIds)
    {
        await DeviceTypesDatabaseService.DeleteStoredPropertiesAsync(dbContext, storedPropertyIdToDeviceTypeIds).ConfigureAwait(false);

        // Inverts the input into type id to property ids, so that each affected type's stored
        // profile is rewritten once.
        Dictionary<int, List<string>> deviceTypeIdToStoredPropertyIds = [];
        foreach (string storedPropertyId in storedPropertyIdToDeviceTypeIds.Keys)
        {
            // GetDerivedTypeIds returns [id] for a non-abstract type and the descendants for an
            // abstract one; Union adds the assigned ids back. Example: a property on abstract type
            // 3 with descendants 7 and 8 touches 7, 8 and 3.
            List<int> deviceTypeIds = [.. storedPropertyIdToDeviceTypeIds[storedPropertyId].SelectMany(DeviceTypeId => GetDerivedTypeIds(DeviceTypeId, false)).Union(storedPropertyIdToDeviceTypeIds[storedPropertyId]).Distinct()];

            foreach (int deviceTypeId in deviceTypeIds)
            {
                if (!deviceTypeIdToStoredPropertyIds.TryGetValue(deviceTypeId, out List<string> propertyIds))
                {
                    propertyIds = [];
                    deviceTypeIdToStoredPropertyIds[deviceTypeId] = propertyIds;
                }
                propertyIds.Add(storedPropertyId);
            }
        }

        // The expansion above calls GetDerivedTypeIds, which takes the read lock, so it has to run
        // before this write lock is taken.
        ReaderWriterLock.EnterWriteLock();
        try
        {
            DeleteStoredProfileProperties([.. storedPropertyIdToDeviceTypeIds.Keys], deviceTypeIdToStoredPropertyIds);
        }
        finally
        {
            ReaderWriterLock.ExitWriteLock();
        }
    }

    public async Task<PaginatedItems<StoredPropertyView>> GetStoredPropertiesFromDbAsync(MsDbContext databaseContext, Dictionary<int, List<int>> deviceTypeIdDict, string query, string sortProperty, StoredPropertyTypeEnum type, bool sortAsc, int skip, int take, bool returnIntersection)
    {
        // FindByIdOrGetDefaultRoot is passed so the database service can turn ids into cached
        // types, with a null id meaning the root type.
        PaginatedItems<StoredPropertyView> paginatedItems = await DeviceTypesDatabaseService.GetStoredProperties(databaseContext, FindByIdOrGetDefaultRoot, deviceTypeIdDict, query, sortProperty, type, sortAsc, skip, take, returnIntersection).ConfigureAwait(false);
        return paginatedItems;
    }

    /// <summary>
    /// The database receives only the profiles for the types listed in storedPropertyDeviceTypes.
    /// The in-memory update applies every entry of deviceTypeIdToProfileRepresentationMap, so the
    /// map can also carry derived types that are not sent to the database.
    /// </summary>
    public async Task<StoredProperty> AddStoredPropertyAsync(MsDbContext dbContext, StoredProperty storedProperty, List<StoredPropertyDeviceType> storedPropertyDeviceTypes, Dictionary<int, ProfileRepresentation> deviceTypeIdToProfileRepresentationMap)
    {
        HashSet<int> selectedDeviceTypes = [.. storedPropertyDeviceTypes.Select(x => x.DeviceTypeId)];
        IEnumerable<KeyValuePair<int, ProfileRepresentation>> profilesFilteredByDeviceTypeId = deviceTypeIdToProfileRepresentationMap.Where(x => selectedDeviceTypes.Contains(x.Key));
        StoredProperty addStoredProperty = await DeviceTypesDatabaseService.AddStoredPropertyAsync(dbContext, storedProperty, storedPropertyDeviceTypes, profilesFilteredByDeviceTypeId.ToDictionary(), null);
        ReaderWriterLock.EnterWriteLock();
        try
        {
            foreach ((int id, ProfileRepresentation representation) in deviceTypeIdToProfileRepresentationMap)
            {
                // Only the first property and the first action of each representation are applied.
                // Each profile is expected to carry one property, and that property's Id is read
                // in AddUpdateStoredProfileProperty.
                AddUpdateStoredProfileProperty(id, representation.Properties.FirstOrDefault().Value, representation.Actions.FirstOrDefault().Value);
            }
            PopulateSemanticTypeToPropertyIdMap();
        }
        finally
        {
            ReaderWriterLock.ExitWriteLock();
        }
        return addStoredProperty;
    }

    public async Task<List<StoredProperty>> AddStoredPropertyAsync(MsDbContext dbContext, List<StoredPropertiesBatchCreateDto> items)
    {
        List<StoredProperty> res = await DeviceTypesDatabaseService.AddStoredPropertyAsync(dbContext, items);
        ReaderWriterLock.EnterWriteLock();
        try
        {
            // An item without a device group attribute applies its own type-to-update map. A group
            // item applies the first update in its map to every type through CreateMapping. Pairs
            // are applied in order, so a later update with the same property id on the same type
            // replaces an earlier one.
            IEnumerable<KeyValuePair<int, StoredPropertyProfileUpdateDto>> typeIdUpdateMap = items.SelectMany(createDto => createDto.StoredPropertyDeviceGroupAttribute is null
                                                                                              ? createDto.DeviceTypeIdToProfileUpdateMap
                                                                                              : CreateMapping(createDto.DeviceTypeIdToProfileUpdateMap.Values.First()));
            foreach ((int typeId, StoredPropertyProfileUpdateDto update) in typeIdUpdateMap)
            {
                AddUpdateStoredProfileProperty(typeId, update.Property, update.Action);
            }
            PopulateSemanticTypeToPropertyIdMap();
        }
        finally
        {
            ReaderWriterLock.ExitWriteLock();
        }
        return res;

        #region Local functions

        // Uses every key of deviceTypeNodeSource, virtual OEM nodes included, with no filtering by
        // the user's roots.
        IEnumerable<KeyValuePair<int, StoredPropertyProfileUpdateDto>> CreateMapping(StoredPropertyProfileUpdateDto rootTypeUpdate)
        {
            return deviceTypeNodeSource.Keys.ToDictionary(typeId => typeId, _ => rootTypeUpdate);
        }

        #endregion
    }

    /// <summary>
    /// The database records the property against the root type only, together with the group
    /// attribute. In memory, the property is written into the stored profile of every node, which
    /// gives group-level properties to all types; no action is added.
    /// </summary>
    public async Task<StoredProperty> AddRootStoredPropertyAsync(MsDbContext dbContext, string propertyId, ProfileProperty profileProperty, StoredProperty storedProperty, StoredPropertyDeviceGroupAttribute storedPropertyDeviceGroupAttribute)
    {
        Dictionary<int, ProfileRepresentation> deviceTypeIdToProfileRepresentationMap = new()
        {
            { rootDeviceTypeId,  new ProfileRepresentation {
                                    Properties = new Dictionary<string, ProfileProperty> { { propertyId, profileProperty } } }
            }
        };

        StoredProperty addedStoredProperty = await DeviceTypesDatabaseService.AddStoredPropertyAsync(dbContext, storedProperty, [], deviceTypeIdToProfileRepresentationMap, storedPropertyDeviceGroupAttribute);
        ReaderWriterLock.EnterWriteLock();
        try
        {
            // Iterates deviceTypeNodeSource rather than DeviceTypeNodes, so the current user's
            // roots do not limit which types receive the property.
            foreach (KeyValuePair<int, ITreeNode<DeviceType, int>> node in deviceTypeNodeSource)
            {
                AddUpdateStoredProfileProperty(node.Key, profileProperty, null);
            }
            PopulateSemanticTypeToPropertyIdMap();
        }
        finally
        {
            ReaderWriterLock.ExitWriteLock();
        }
        return addedStoredProperty;
    }

    /// <summary>
    /// After the database update, each assigned type gets the profile's first property and first
    /// action with IsInherited off. Each child listed for that type gets a copy with the flag on.
    /// Returns the distinct ids of all assigned types and their listed children.
    /// </summary>
    public async Task<List<int>> UpdateStoredPropertyAsync(MsDbContext dbContext, StoredProperty existingStoredProperty, StoredProperty storedProperty,
    List<StoredPropertyDeviceType> storedPropertyDeviceTypes, ProfileRepresentation profileRepresentation, Dictionary<int, List<int>> childDeviceTypeIdsMap)
    {
        await DeviceTypesDatabaseService.UpdateStoredPropertyAsync(dbContext, existingStoredProperty, storedProperty, storedPropertyDeviceTypes, profileRepresentation, null).ConfigureAwait(false);
        ReaderWriterLock.EnterWriteLock();
        try
        {
            //since we only able to handle stored properties within one device context, we can be sure that all device types must be updated with the same profile representation
            //and skip the api call to fetch the representations for the other additional device types
            foreach (StoredPropertyDeviceType storedPropertyDeviceType in storedPropertyDeviceTypes)
            {
                // The assigned type gets these instances with the flag off; its children get a
                // copy with the flag on.
                if (profileRepresentation.Properties.Values.Count > 0)
                {
                    profileRepresentation.Properties.Values.First().IsInherited = false;
                }
                if (profileRepresentation.Actions.Values.Count > 0)
                {
                    profileRepresentation.Actions.Values.First().IsInherited = false;
                }
                int id = storedPropertyDeviceType.DeviceTypeId;
                AddUpdateStoredProfileProperty(id, profileRepresentation.Properties.FirstOrDefault().Value, profileRepresentation.Actions.FirstOrDefault().Value);
                // The indexer throws KeyNotFoundException when the map lacks an assigned type id,
                // so the caller must include each assigned type as a key, even with an empty child
                // list.
                List<int> childIds = childDeviceTypeIdsMap[id];

                // The serialize and deserialize round trip produces separate objects, so turning
                // IsInherited on for the copy does not change the instances just stored on the
                // assigned type. All children of this type share this one copy.
                ProfileRepresentation inheritedRepresentation = ProfileRepresentation.Deserialize(ProfileRepresentation.Serialize(profileRepresentation));
                if (inheritedRepresentation.Properties.Values.Count > 0)
                {
                    inheritedRepresentation.Properties.Values.First().IsInherited = true;
                }
                if (inheritedRepresentation.Actions.Values.Count > 0)
                {
                    inheritedRepresentation.Actions.Values.First().IsInherited = true;
                }
                foreach (int childId in childIds)
                {
                    AddUpdateStoredProfileProperty(childId, inheritedRepresentation.Properties.FirstOrDefault().Value, inheritedRepresentation.Actions.FirstOrDefault().Value);
                }
            }
            PopulateSemanticTypeToPropertyIdMap();
            // Each list is built from the children and then the parent id is appended. Example:
            // {3: [7, 8], 5: []} gives [7, 8, 3, 5].
            return childDeviceTypeIdsMap.SelectMany(x => new List<int>(x.Value) { x.Key }).Distinct().ToList();
        }
        finally
        {
            ReaderWriterLock.ExitWriteLock();
        }
    }

    /// <summary>
    /// The database update targets a single assignment on the root type with the group attribute.
    /// In memory, the property replaces its flat-map entry and is written into the stored profile
    /// of every node, with no action. Returns the root id.
    /// </summary>
    public async Task<int> UpdateRootStoredPropertyAsync(MsDbContext dbContext, StoredProperty existingStoredProperty, StoredProperty storedProperty,
    ProfileProperty profileProperty, StoredPropertyDeviceGroupAttribute storedPropertyDeviceGroupAttribute)
    {
        ProfileRepresentation profileRepresentation = new()
        {
            Properties = new Dictionary<string, ProfileProperty> { { existingStoredProperty.PropertyId, profileProperty } }
        };
        List<StoredPropertyDeviceType> storedPropertyDeviceTypes = [new()
            {
                DeviceTypeId = rootDeviceTypeId,
                StoredPropertyId = existingStoredProperty.Id
            }];

        await DeviceTypesDatabaseService.UpdateStoredPropertyAsync(dbContext, existingStoredProperty, storedProperty, storedPropertyDeviceTypes, profileRepresentation, storedPropertyDeviceGroupAttribute).ConfigureAwait(false);
        ReaderWriterLock.EnterWriteLock();
        try
        {
            // The flat-map entry is replaced here directly because this path calls
            // ModifyDeviceTypeWithStoredPropertyList rather than AddUpdateStoredProfileProperty.
            deviceProfileProperties[profileProperty.Id] = profileProperty;
            foreach (KeyValuePair<int, ITreeNode<DeviceType, int>> node in deviceTypeNodeSource)
            {
                ModifyDeviceTypeWithStoredPropertyList(node.Key, [profileProperty.Id], profileProperty, null, false);
            }
            PopulateSemanticTypeToPropertyIdMap();
        }
        finally
        {
            ReaderWriterLock.ExitWriteLock();
        }
        return rootDeviceTypeId;
    }

    public async Task<StoredPropertyContainer> GetStoredPropertyFromDbByIdAsync(MsDbContext databaseContext, int id)
    {
        // Passes FindByIdOrGetDefaultRoot so the database service resolves ids, and treats a null
        // id as the root type.
        return await DeviceTypesDatabaseService.GetStoredPropertyByIdAsync(databaseContext, FindByIdOrGetDefaultRoot, id).ConfigureAwait(false);
    }

    public async Task<Dictionary<string, IEnumerable<int>>> GetStoredPropertyIdToDeviceTypeIdsFromDbAsync(MsDbContext databaseContext, List<int> ids)
    {
        // Passes FindByIdOrGetDefaultRoot so the database service resolves ids, and treats a null
        // id as the root type.
        return await DeviceTypesDatabaseService.GetStoredPropertyIdToDeviceTypeIdsFromDbAsync(databaseContext, FindByIdOrGetDefaultRoot, ids).ConfigureAwait(false);
    }

    /// <summary>
    /// Group properties are told apart by their property id, expression-based ones by having a row
    /// in StoredPropertyExpressions.
    /// </summary>
    public async Task<List<(int Id, string PropertyId)>> GetIdPropertyIdListByPropertyTypeAsync(MsDbContext databaseContext,
        bool isDeviceGroupStoredProperty, bool includeExpressionBasedProperties, int[]? managedPropertyIds)
    {
        // Comparing Contains with the flag picks either only group properties or only non-group
        // ones. A null managedPropertyIds applies no id filter, and an empty array matches
        // nothing.
        var groupIdentifier = StoredProperty.FullGroupStoredPropertyIdentifier;
        IQueryable<StoredProperty> query = databaseContext.StoredProperties.AsNoTracking()
            .Where(x => x.PropertyId.Contains(groupIdentifier) == isDeviceGroupStoredProperty);
        if (!includeExpressionBasedProperties)
        {
            // The Any over StoredPropertyExpressions is part of the same LINQ query sent to the
            // database, not a separate round trip.
            query = query.Where(x => !databaseContext.StoredPropertyExpressions.Any(e => e.StoredPropertyId == x.Id));
        }

        if (managedPropertyIds != null)
        {
            query = query.Where(x => managedPropertyIds.Contains(x.Id));
        }

        // The query projects to an anonymous type and converts to value tuples in memory, because
        // C# expression trees cannot contain tuple literals.
        var list = await query.Select(x => new { x.Id, x.PropertyId }).ToListAsync().ConfigureAwait(false);
        return list.Select(x => (x.Id, x.PropertyId)).ToList();
    }

    /// <summary>
    /// Returns only the types a property is directly assigned to in the database; derived types
    /// that inherit it in memory are not included.
    /// </summary>
    public async Task<List<int>> GetDeviceTypeIdsFromDbAsync(MsDbContext databaseContext, string propertyId)
    {
        return await databaseContext.StoredPropertyDeviceTypes.Where(x => x.StoredProperty.PropertyId == propertyId)
            .Select(x => x.DeviceTypeId).Distinct().ToListAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Resolves the property ids to stored property ids and then deletes like the id-based delete, so
    /// group properties count under the root type and the device type access check applies.
    /// </summary>
    public async Task DeleteAllStoredPropertiesFromDbAndMemoryAsync(MsDbContext dbContext, List<string> propertyIds)
    {
        // Property ids with no stored-property row are dropped. If none match, the delete receives
        // an empty map.
        List<int> ids = await dbContext.StoredProperties.Where(x => propertyIds.Contains(x.PropertyId))
            .Select(x => x.Id).ToListAsync().ConfigureAwait(false);
        var storedPropertyIdToDeviceTypeIds = await GetStoredPropertyIdToDeviceTypeIdsFromDbAsync(dbContext, ids).ConfigureAwait(false);
        await DeleteStoredPropertiesFromDbAndMemoryAsync(dbContext, storedPropertyIdToDeviceTypeIds).ConfigureAwait(false);
    }

    /// <summary>
    /// The database is updated first, then the cached entities. Deactivated and DeactivatedByUser
    /// get the same value, which marks the change as a user choice that
    /// DeactivateNonCertifiedDeviceTypes leaves alone. Ids the current user cannot see are logged
    /// and not changed in memory.
    /// </summary>
    public void UpdateDeviceTypesDeactivated(MsDbContext context, IEnumerable<int> deviceTypeIds, bool deactivated)
    {
        DeviceTypesDatabaseService.UpdateDeviceTypesDeactivated(context, deviceTypeIds, deactivated);
        ReaderWriterLock.EnterWriteLock();
        try
        {
            foreach (int deviceTypeId in deviceTypeIds)
            {
                if (DeviceTypeNodes.TryGetValue(deviceTypeId, out ITreeNode<DeviceType, int> treeNode))
                {
                    treeNode.Entity.Deactivated = deactivated;
                    treeNode.Entity.DeactivatedByUser = deactivated;
                }
                else
                {
                    Log.Error("Invalid device type id: {DeviceTypeId}", deviceTypeId);
                }
            }
        }
        finally
        {
            ReaderWriterLock.ExitWriteLock();
        }
    }

    /// <summary>
    /// A null id returns null without taking the lock. When onlyActivated is true, a deactivated
    /// type gives null. When it is false or null, any type visible to the user is returned.
    /// </summary>
    public DeviceType FindById(int? deviceTypeId, bool? onlyActivated = null)
    {
        if (deviceTypeId is null)
        {
            return null;
        }

        ReaderWriterLock.EnterReadLock();
        try
        {
            // On a FilteredDictionary this is a per-key visibility check, so a single lookup does
            // not build the full filtered cache.
            bool containsNode = DeviceTypeNodes.TryGetValue(deviceTypeId.Value, out ITreeNode<DeviceType, int> node);
            if (onlyActivated != null)
            {
                if (!containsNode && node is null)
                {
                    return null;
                }

                // Example: a deactivated type gives null with onlyActivated true and its entity
                // with onlyActivated false.
                return node.Entity.Deactivated && (bool)onlyActivated ? null : node.Entity;
            }

            return node?.Entity;
        }
        finally
        {
            ReaderWriterLock.ExitReadLock();
        }
    }

    /// <summary>
    /// Removes duplicate ids, skips ids that are unknown or not visible to the user, and builds the
    /// list before the read lock is released.
    /// </summary>
    public IReadOnlyList<DeviceType> FindByIds(IEnumerable<int> deviceTypeIds, bool? onlyActivated = null)
    {
        ReaderWriterLock.EnterReadLock();
        try
        {
            if (deviceTypeIds is null || !deviceTypeIds.Any())
            {
                Log.Debug("Null device type ids input for finding device type");
                return [];
            }

            // Captured once so that ContainsKey and the indexer below use the same view.
            IReadOnlyDictionary<int, ITreeNode<DeviceType, int>> availableTypes = DeviceTypeNodes;
            IEnumerable<DeviceType> foundTypes = deviceTypeIds.Distinct().Where(availableTypes.ContainsKey).Select(x => availableTypes[x].Entity);
            if (onlyActivated != null)
            {
                // Keeps a type when it is active or when onlyActivated is false.
                foundTypes = foundTypes.Where(e => !e.Deactivated || !(bool)onlyActivated);
            }

            return foundTypes.ToList();
        }
        finally
        {
            ReaderWriterLock.ExitReadLock();
        }
    }

    /// <summary>
    /// AsQueryable lets the in-memory entities go through the same Paginate extension used for
    /// database queries. An empty query gives a null filter expression, and a non-empty one is a
    /// case-insensitive substring match on Name.
    /// </summary>
    public PaginatedItems<DeviceType> FindDeviceTypes(bool? isAbstract, string query, string sortProperty, bool sortAsc, int skip, int take)
    {
        ReaderWriterLock.EnterReadLock();
        try
        {
            IQueryable<DeviceType> types = DeviceTypeNodes.Values.Select(x => x.Entity).AsQueryable();
            if (isAbstract.HasValue)
            {
                types = types.Where(x => x.IsAbstract == isAbstract);
            }
            Expression<Func<DeviceType, bool>> queryExpression = GetQueryExpression(query);
            PaginatedItems<DeviceType> paginatedDeviceTypes = types.Paginate(skip, take, queryExpression, sortProperty, sortAsc);
            // Copies only Items and TotalCount into a new result.
            return new PaginatedItems<DeviceType>
            {
                Items = paginatedDeviceTypes.Items,
                TotalCount = paginatedDeviceTypes.TotalCount
            };
        }
        finally
        {
            ReaderWriterLock.ExitReadLock();
        }
    }

    /// <summary>
    /// Walks depth-first from each root. A visible node that has a matching property in its device
    /// profile is recorded, and its subtree is not visited. A node that is not visible is still
    /// walked through, so visible matches below it are found. A node with no entry in
    /// deviceTypeProfiles ends the walk on its branch.
    /// </summary>
    public IReadOnlyCollection<int> FindDeviceTypeIdsByPropertySemanticTypes(Predicate<DataPointSemanticType> semanticTypePredicate, IReadOnlyCollection<int> rootDeviceTypeIds)
    {
        ReaderWriterLock.EnterReadLock();
        try
        {
            HashSet<int> result = [];
            if (rootDeviceTypeIds is not { Count: > 0 })
            {
                // Without given roots, the parentless entries in the tree are used; the pattern
                // also matches a null node or entity.
                rootDeviceTypeIds = deviceTypeNodeSource.Where(n => n.Value is not { Entity: { ParentId: not null } })
                                                        .Select(n => n.Key)
                                                        .ToList();
            }
            IReadOnlyDictionary<int, ITreeNode<DeviceType, int>> availableTypes = DeviceTypeNodes;
            IEnumerable<ITreeNode<DeviceType, int>> rootNodes = rootDeviceTypeIds
                .Select(rId =>
                {
                    // Roots are looked up in the unfiltered map and unknown ids are dropped, while
                    // visibility is checked per node in handler.
                    return deviceTypeNodeSource.TryGetValue(rId, out ITreeNode<DeviceType, int> node)
                        ? node
                        : null;
                })
                .Where(rNode => rNode is not null);
            foreach (ITreeNode<DeviceType, int> node in rootNodes)
            {
                TraverseDeep(node, handler);
            }
            return result;

            void TraverseDeep(ITreeNode<DeviceType, int> node, Func<ITreeNode<DeviceType, int>, bool> handler)
            {
                if (!handler.Invoke(node))
                {
                    return;
                }

                if (node.Children is { Count: > 0 })
                {
                    foreach (ITreeNode<DeviceType, int> child in node.Children)
                    {
                        TraverseDeep(child, handler);
                    }
                }
            }

            // A true return means keep descending and a false return means stop. Example: root A
            // has no match, so the walk continues; its child B matches and is recorded, and B's
            // children are skipped; a node whose profile is missing stops its branch.
            bool handler(ITreeNode<DeviceType, int> typeTreeNode)
            {
                //for each profile,
                //for each property,
                //if any property is of type semanticTypePredicate(), add to the results
                if (deviceTypeProfiles.TryGetValue(typeTreeNode.Id, out ProfileRepresentation profile))
                {
                    if (availableTypes.ContainsKey(typeTreeNode.Id))
                    {
                        if (profile.Properties.Any(p => semanticTypePredicate(p.Value.SemanticType)))
                        {
                            result.Add(typeTreeNode.Id);
                            return false;
                        }
                    }

                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        finally
        {
            ReaderWriterLock.ExitReadLock();
        }
    }

    public IEnumerable<DeviceType> FindNonAbstractActiveTypesByInternalIds(IEnumerable<string> internalIds)
    {
        ReaderWriterLock.EnterReadLock();
        try
        {
            // The set makes each membership test in the Where below a hash lookup.
            HashSet<string> internalIdSet = [.. internalIds.Distinct()];
            return DeviceTypeNodes.Values
                                  .Where(x => internalIdSet.Contains(x.Entity.InternalId)
                                              && !x.Entity.IsAbstract
                                              && !x.Entity.Deactivated)
                                  .Select(x => x.Entity);
        }
        finally
        {
            ReaderWriterLock.ExitReadLock();
        }
    }

    /// <summary>
    /// Only types visible to the user are checked; unknown ids are ignored, and an empty input
    /// gives false.
    /// </summary>
    public bool HaveAnyInactivatedType(IEnumerable<int> deviceTypeIds)
    {
        ReaderWriterLock.EnterReadLock();
        try
        {
            HashSet<int> deviceTypeIdSet = deviceTypeIds.ToHashSet();
            return DeviceTypeNodes.Values
                                   .Where(t => deviceTypeIdSet.Contains(t.Id))
                                   .Any(t => t.Entity.Deactivated);
        }
        finally
        {
            ReaderWriterLock.ExitReadLock();
        }
    }

    public IReadOnlyList<DeviceType> Filter(Func<DeviceType, bool> predicate)
    {
        // Passes an identity selector so the list holds the matching entities themselves.
        return Filter(predicate, x => x);
    }

    public IReadOnlyList<T> Filter<T>(Func<DeviceType, bool> predicate, Func<DeviceType, T> selector)
    {
        ReaderWriterLock.EnterReadLock();
        try
        {
            // Builds the list before the read lock is released.
            return DeviceTypeNodes.Values.Select(v => v.Entity).Where(predicate).Select(selector).ToList();
        }
        finally
        {
            ReaderWriterLock.ExitReadLock();
        }
    }

    public IEnumerable<DeviceType> GetAll()
    {
        ReaderWriterLock.EnterReadLock();
        try
        {
            // Returns the entities of the types visible to the current user.
            return DeviceTypeNodes.Values.Select(x => x.Entity);
        }
        finally
        {
            ReaderWriterLock.ExitReadLock();
        }
    }

    public IEnumerable<DeviceType> FindByInternalIds(IEnumerable<string> internalIds)
    {
        ReaderWriterLock.EnterReadLock();
        try
        {
            HashSet<string> internalIdSet = internalIds.Distinct().ToHashSet();
            // Matches InternalId exactly, including case, against the types visible to the user.
            return DeviceTypeNodes.Values.Where(t => internalIdSet.Contains(t.Entity.InternalId)).Select(e => e.Entity);
        }
        finally
        {
            ReaderWriterLock.ExitReadLock();
        }
    }

    public IEnumerable<DeviceType> QueryByName(string name)
    {
        ReaderWriterLock.EnterReadLock();
        try
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return [];
            }
            // Both sides are upper-cased, so the match ignores case. An empty or whitespace name
            // returns an empty sequence.
            return DeviceTypeNodes.Values.Where(t => t.Entity.Name.ToUpper().Contains(name.ToUpper())).Select(e => e.Entity);
        }
        finally
        {
            ReaderWriterLock.ExitReadLock();
        }
    }

    public List<DeviceType> GetParentTypes(int deviceTypeId)
    {
        ReaderWriterLock.EnterReadLock();
        try
        {
            if (!DeviceTypeNodes.TryGetValue(deviceTypeId, out ITreeNode<DeviceType, int> node))
            {
                return [];
            }
            // Uses the ancestor chain from the node's GetAncestors, which follows the links made
            // during loading. Only the starting id is checked against the user's view; an unknown
            // or hidden id gives an empty list.
            return [.. node.GetAncestors().Select(node => node.Entity)];
        }
        finally
        {
            ReaderWriterLock.ExitReadLock();
        }
    }

    public List<int> GetParentTypeIds(int deviceTypeId)
    {
        ReaderWriterLock.EnterReadLock();
        try
        {
            if (!DeviceTypeNodes.TryGetValue(deviceTypeId, out ITreeNode<DeviceType, int> node))
            {
                return [];
            }
            // Uses the ancestor chain from the node's GetAncestors, which follows the links made
            // during loading. Only the starting id is checked against the user's view; an unknown
            // or hidden id gives an empty list.
            return [.. node.GetAncestors().Select(node => node.Id)];
        }
        finally
        {
            ReaderWriterLock.ExitReadLock();
        }
    }

    /// <summary>
    /// A non-abstract type returns just its own id. An abstract type returns the ids from
    /// GetAllChildNodes, optionally only the non-abstract ones. Example: concrete type 5 gives [5];
    /// abstract group 3 with concrete children 7 and 8 gives [7, 8] when onlyNonAbstract is true.
    /// </summary>
    public List<int> GetDerivedTypeIds(int deviceTypeId, bool onlyNonAbstract)
    {
        ReaderWriterLock.EnterReadLock();
        try
        {
            if (!DeviceTypeNodes.TryGetValue(deviceTypeId, out ITreeNode<DeviceType, int> treeNode))
            {
                return [];
            }
            if (!treeNode.Entity.IsAbstract)
            {
                return [treeNode.Id];
            }
            return onlyNonAbstract ? [.. TreeNode<DeviceType, int>.GetAllChildNodes(treeNode).Where(node => !node.Entity.IsAbstract).Select(node => node.Id)] : [.. TreeNode<DeviceType, int>.GetAllChildNodes(treeNode).Select(node => node.Id)];
        }
        finally
        {
            ReaderWriterLock.ExitReadLock();
        }
    }

    /// <summary>
    /// A deactivated starting type gives an empty list. Otherwise it returns the active nodes from
    /// GetAllChildNodes, abstract or not. Unlike GetDerivedTypeIds, a non-abstract start does not
    /// short-circuit.
    /// </summary>
    public List<int> GetDerivedActiveTypeIds(int deviceTypId)
    {
        ReaderWriterLock.EnterReadLock();
        try
        {
            if (!DeviceTypeNodes.TryGetValue(deviceTypId, out ITreeNode<DeviceType, int> treeNode))
            {
                return [];
            }
            if (treeNode.Entity.Deactivated)
            {
                return [];
            }
            return [.. TreeNode<DeviceType, int>.GetAllChildNodes(treeNode).Where(node => !node.Entity.Deactivated).Select(node => node.Id)];
        }
        finally
        {
            ReaderWriterLock.ExitReadLock();
        }
    }

    /// <summary>
    /// Removes the starting id from the result of GetDerivedTypeIds. Example: a concrete type 5
    /// gives [5] there and therefore [] here.
    /// </summary>
    public List<int> GetDerivedTypeIdsWithoutParent(int deviceTypeId, bool onlyNonAbstract = false)
    {
        List<int> deviceTypeIds = GetDerivedTypeIds(deviceTypeId, onlyNonAbstract);
        if (deviceTypeIds.Contains(deviceTypeId))
        {
            deviceTypeIds.Remove(deviceTypeId);
        }
        return deviceTypeIds;
    }

    public List<int> GetNonAbstractDerivedTypeIds(int deviceTypeId)
    {
        return GetDerivedTypeIds(deviceTypeId, true);
    }

    /// <summary>
    /// The name match uses the ContainsIgnoreCase extension; an empty typeName returns every
    /// visible non-abstract type, keyed by id.
    /// </summary>
    public IDictionary<int, DeviceType> GetNonAbstractTypesDictionary(string typeName)
    {
        ReaderWriterLock.EnterReadLock();
        try
        {
            return DeviceTypeNodes.Values
                .Select(node => node.Entity)
                .Where(t => !t.IsAbstract && (string.IsNullOrEmpty(typeName) || t.Name.ContainsIgnoreCase(typeName)))
                .ToDictionary(t => t.Id, t => t);
        }
        finally
        {
            ReaderWriterLock.ExitReadLock();
        }
    }

    public List<ProfileProperty> GetSyntheticProfileProperties()
    {
        // Returns a new list of the values without taking the lock.
        return [.. syntheticProfileProperties.Values];
    }

    /// <summary>
    /// Starting at startFrom, looked up in the unfiltered map, it finds the largest unselected
    /// active subtrees that sit beside a selected one and returns their top nodes, excluding the
    /// start node. When nothing under the start is selected, the result is empty.
    /// </summary>
    public IEnumerable<DeviceType> GetDeviceTypesNotInList(IReadOnlyList<int> selectedDeviceTypeIds, int startFrom = 1)
    {
        ReaderWriterLock.EnterReadLock();
        try
        {
            if (!deviceTypeNodeSource.TryGetValue(startFrom, out ITreeNode<DeviceType, int> root))
            {
                return [];
            }

            HashSet<ITreeNode<DeviceType, int>> output = [];
            GetDeviceTypesNotInList(selectedDeviceTypeIds, root, output);
            return output.Where(x => x.Id != root.Id).Select(x => x.Entity);
        }
        finally
        {
            ReaderWriterLock.ExitReadLock();
        }
    }

    /// <summary>
    /// Returns true when the node is selected or some active descendant is. When only some active
    /// children contain a selection, the children without one are added to output. Example: root 1
    /// has children 2 and 3, node 2 has leaves 4 and 5, and 4 is selected. Node 2 adds 5, the root
    /// adds 3, and the output is {5, 3}.
    /// </summary>
    private bool GetDeviceTypesNotInList(IReadOnlyList<int> selectedDeviceTypeIds, ITreeNode<DeviceType, int> node, ISet<ITreeNode<DeviceType, int>> output)
    {
        if (selectedDeviceTypeIds.Contains(node.Id))
        {
            return true;
        }

        List<ITreeNode<DeviceType, int>> activeChildren = [.. node.Children.Where(x => !x.Entity.Deactivated)];
        if (activeChildren.Count == 0)
        {
            return false;
        }

        List<ITreeNode<DeviceType, int>> uncoveredChildren = [.. activeChildren.Where(x => !GetDeviceTypesNotInList(selectedDeviceTypeIds, x, output))];
        if (uncoveredChildren.Count == 0)
        {
            return true;
        }
        if (uncoveredChildren.Count == activeChildren.Count)
        {
            return false;
        }

        uncoveredChildren.ForEach(x => output.Add(x));
        return true;
    }

    public ProfileProperty GetProfilePropertyById(string profilePropertyId)
    {
        ReaderWriterLock.EnterReadLock();
        try
        {
            // Searches the flat map, so the result can be a device-profile, stored or synthetic
            // property from any type.
            if (deviceProfileProperties.TryGetValue(profilePropertyId, out ProfileProperty profileProperty))
            {
                return profileProperty;
            }
            return null;
        }
        finally
        {
            ReaderWriterLock.ExitReadLock();
        }
    }

    public PropertyType? GetProfilePropertyTypeById(string profilePropertyId)
    {
        // Returns null when the property is unknown or has no Type.
        return GetProfilePropertyById(profilePropertyId)?.Type?.Type;
    }

    public IEnumerable<string> GetPropertyIdsBySemanticType(DataPointSemanticType semanticType)
    {
        ReaderWriterLock.EnterReadLock();
        try
        {
            // Scans the flat map, so stored and synthetic properties count too. The array overload
            // below reads the precomputed index, which covers device profiles only.
            return deviceProfileProperties.Values.Where(x => x.SemanticType == semanticType).Select(x => x.Id).ToList();
        }
        finally
        {
            ReaderWriterLock.ExitReadLock();
        }
    }

    public IEnumerable<string> GetPropertyIdsBySemanticType(DataPointSemanticType[] semanticTypes)
    {
        ReaderWriterLock.EnterReadLock();
        try
        {
            List<string> ids = [];
            foreach (DataPointSemanticType semanticType in semanticTypes)
            {
                // A semantic type missing from the index, such as None, adds nothing.
                if (semanticTypeToPropertyIdMap.TryGetValue(semanticType, out List<string> propertyIds))
                {
                    ids.AddRange(propertyIds);
                }
            }
            return ids;
        }
        finally
        {
            ReaderWriterLock.ExitReadLock();
        }
    }

    /// <summary>
    /// Return the stored property id with matching device type id and semanticType
    /// </summary>
    public string GetPropertyIdBySemanticType(int deviceTypeId, DataPointSemanticType semanticType)
    {
        ReaderWriterLock.EnterReadLock();
        try
        {
            // Searches only the type's device profile in deviceTypeProfiles and returns the Id of
            // the first matching property in dictionary order.
            if (deviceTypeProfiles.TryGetValue(deviceTypeId, out ProfileRepresentation profile))
            {
                return profile.Properties.Values.FirstOrDefault(x => x.SemanticType == semanticType)?.Id;
            }
            return null;
        }
        finally
        {
            ReaderWriterLock.ExitReadLock();
        }
    }

    /// <summary>
    /// Return all stored property id with matching device type id and semanticType
    /// </summary>
    public IEnumerable<string> GetPropertyIdsBySemanticType(int deviceTypeId, DataPointSemanticType semanticType)
    {
        ReaderWriterLock.EnterReadLock();
        try
        {
            if (deviceTypeProfiles.TryGetValue(deviceTypeId, out ProfileRepresentation profile))
            {
                // Returns the keys of matching device-profile properties, or null rather than an
                // empty sequence for an unknown type.
                return profile.Properties.Where(x => x.Value.SemanticType == semanticType).Select(x => x.Key);
            }
            return null;
        }
        finally
        {
            ReaderWriterLock.ExitReadLock();
        }
    }

    public IEnumerable<int> GetAllDeviceTypeIds(bool onlyActive = false)
    {
        ReaderWriterLock.EnterReadLock();
        try
        {
            // Covers only types visible to the user; with onlyActive set, deactivated types are
            // skipped.
            return onlyActive ? DeviceTypeNodes.Where(kv => !kv.Value.Entity.Deactivated).Select(kv => kv.Key) : DeviceTypeNodes.Keys;
        }
        finally
        {
            ReaderWriterLock.ExitReadLock();
        }
    }

    public bool HasSemanticProperty(int? deviceTypeId)
    {
        if (deviceTypeId is null)
        {
            Log.Warning("Device has null device type id");
            return false;
        }

        // Reads the set built during loading, which no stored-property method changes.
        return deviceTypeIdsHasSemanticProperty.Contains(deviceTypeId.Value);
    }

    /// <summary>
    /// Returns a new representation built from the cached profile. When asked, it adds the stored
    /// actions as clones and the stored properties as the cached instances. It then adds each
    /// synthetic property that is not on the ignored list, plus ignored ones when they are agent
    /// properties on an agent type or printer properties on a linked-printer type. Returns null for
    /// an unknown type.
    /// </summary>
    public ProfileRepresentation GetDeviceTypeProfile(int deviceTypeId, bool includeStoredProperties = false)
    {
        ReaderWriterLock.EnterReadLock();
        try
        {
            if (deviceTypeProfiles.TryGetValue(deviceTypeId, out ProfileRepresentation profile))
            {
                ProfileRepresentation deviceProfile = new(profile);
                if (includeStoredProperties && deviceStoredPropertyProfiles.TryGetValue(deviceTypeId, out ProfileRepresentation storedPropertyProfile))
                {
                    deviceProfile.Actions.AddRange(storedPropertyProfile.Actions.ToDictionary(k => k.Key, v => v.Value.Clone()));
                    deviceProfile.Properties.AddRange(storedPropertyProfile.Properties);
                }
                foreach (KeyValuePair<string, ProfileProperty> syntheticProperty in syntheticProfileProperties)
                {
                    bool isLinkedAgentToPrinterClient = PropertyHelper.LinkedAgentProperties.Contains(syntheticProperty.Key);
                    bool isLinkedPrinterSpecific = PropertyHelper.LinkedPrinterProperties.Contains(syntheticProperty.Key);
                    bool isIgnoredSyntheticProperty = PropertyHelper.IgnoredSyntheticPropertyIds.Contains(syntheticProperty.Key);
                    if ((deviceProfile.IsAgent && isLinkedAgentToPrinterClient) || (deviceProfile.IsLinkedPrinter && isLinkedPrinterSpecific) || !isIgnoredSyntheticProperty)
                    {
                        deviceProfile.Properties.Add(syntheticProperty.Key, syntheticProperty.Value);
                    }
                }
                return deviceProfile;
            }
            return null;
        }
        finally
        {
            ReaderWriterLock.ExitReadLock();
        }
    }

    public IEnumerable<ProfileProperty> GetDeviceTypePropertyByName(int deviceTypeId, string propertyName)
    {
        List<ProfileProperty> deviceTypeStoredPropretyList = [];
        if (propertyName.IsNullOrEmpty())
        {
            // An empty name or an unknown type gives null. Otherwise the result is a list,
            // possibly empty, of every property, including stored and synthetic ones, whose Name
            // matches regardless of case.
            return null;
        }

        ProfileRepresentation deviceTypeProfileRestation = GetDeviceTypeProfile(deviceTypeId, true);
        if (deviceTypeProfileRestation is null)
        {
            return null;
        }

        foreach (KeyValuePair<string, ProfileProperty> deviceTypeStoredProperty in deviceTypeProfileRestation.Properties)
        {
            if (deviceTypeStoredProperty.Value.Name.Equals(propertyName, StringComparison.InvariantCultureIgnoreCase))
            {
                deviceTypeStoredPropretyList.Add(deviceTypeStoredProperty.Value);
            }

        }
        return deviceTypeStoredPropretyList;
    }

    public ProfileProperty GetGroupLevelStoredPropertyByName(string propertyName)
    {
        // Searches the root type's full profile, stored and synthetic properties included, by
        // case-insensitive Name.
        return GetDeviceTypeProfile(rootDeviceTypeId, true).Properties.Values.FirstOrDefault(x => x.Name.Equals(propertyName, StringComparison.InvariantCultureIgnoreCase));
    }

    /// <summary>
    /// True when one of the listed types has a property, from its device, stored or synthetic set,
    /// whose name or id matches regardless of case, ignoring ids in propertyIdsToIgnore. It returns
    /// false as soon as a listed type has no profile, even if a later type would match.
    /// </summary>
    public bool PropertyExistsOnDeviceType(int[] deviceTypeIds, string propertyName, string propertyId, string[] propertyIdsToIgnore)
    {
        if (propertyName.IsNullOrEmpty() && propertyId.IsNullOrEmpty())
        {
            return false;
        }

        foreach (int id in deviceTypeIds)
        {
            ProfileRepresentation deviceTypeProfileRestation = GetDeviceTypeProfile(id, true);
            if (deviceTypeProfileRestation is null)
            {
                return false;
            }

            foreach ((string currentId, ProfileProperty currentProfileProperty) in deviceTypeProfileRestation.Properties)
            {
                // The comparison with false makes a null ignore list mean nothing is ignored.
                if ((propertyIdsToIgnore is not null && propertyIdsToIgnore.Contains(currentId)) == false)
                {
                    if (currentProfileProperty.Name.Equals(propertyName, StringComparison.InvariantCultureIgnoreCase) || currentId.Equals(propertyId, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    public bool PropertyExistsOnAnyDeviceType(string propertyName, string propertyId)
    {
        if (propertyName.IsNullOrEmpty() && propertyId.IsNullOrEmpty())
        {
            return false;
        }

        // Searches only stored-property profiles, inherited copies included; device-profile and
        // synthetic properties are not checked.
        foreach ((string currentId, ProfileProperty currentProfileProperty) in deviceStoredPropertyProfiles.Values.SelectMany(representation => representation.Properties))
        {
            if (currentProfileProperty.Name.Equals(propertyName, StringComparison.InvariantCultureIgnoreCase) || currentId.Equals(propertyId, StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    public List<string> FindAllPropertiesWithSameSemanticType(string propertyId)
    {
        // Returns the first index list that contains the id, as the live list, or null when no
        // semantic type lists it.
        return semanticTypeToPropertyIdMap.Values.FirstOrDefault(x => x.Contains(propertyId));
    }

    /// <summary>
    /// Loads every non-abstract type from the database with tracking and deactivates those not in
    /// certifiedDevices, clearing DeactivatedByUser on them. A certified type that was deactivated
    /// but not by a user is reactivated, and a certified type a user deactivated is left as is. The
    /// same rules are applied to the cached entities, and the database changes are saved after the
    /// lock is released.
    /// </summary>
    public void DeactivateNonCertifiedDeviceTypes(IEnumerable<int> certifiedDevices)
    {
        MsDbContext context = DbContextFactory.CreateNewApplicationDbContext();
        List<DeviceType> allTypes = [.. context.DeviceTypes.Where(x => x.IsAbstract == false)];
        // Example: non-abstract ids [4, 5, 6] with certified [4, 6] give [5].
        IEnumerable<int> deactivateDeviceTypes = allTypes.Select(x => x.Id).Except(certifiedDevices);
        string strDeactivatedTypes = string.Join(",", deactivateDeviceTypes);
        Log.Debug("deactivating device types: {StrDeactivatedTypes}", strDeactivatedTypes);

        allTypes.ForEach(x =>
        {
            if (x.Deactivated && !x.DeactivatedByUser && !deactivateDeviceTypes.Contains(x.Id))
            {
                //don't touch deviceTypes that user deactivated
                x.Deactivated = false;
            }
            else if (deactivateDeviceTypes.Contains(x.Id))
            {
                x.Deactivated = true;
                x.DeactivatedByUser = false;
            }
        });
        ReaderWriterLock.EnterWriteLock();
        try
        {
            // The cached view also holds abstract types, whose ids are never in
            // deactivateDeviceTypes, so for them only the reactivation branch can apply.
            DeviceTypeNodes.Values.Select(node => node.Entity).ToList().ForEach(x =>
            {
                if (x.Deactivated && !x.DeactivatedByUser && !deactivateDeviceTypes.Contains(x.Id))
                {
                    //don't touch deviceTypes that user deactivated
                    x.Deactivated = false;
                }
                else if (deactivateDeviceTypes.Contains(x.Id))
                {
                    x.Deactivated = true;
                    x.DeactivatedByUser = false;
                }
            });
        }
        finally
        {
            ReaderWriterLock.ExitWriteLock();
        }
        context.SaveChanges();
    }

    public DeviceType FindByInternalId(string internalId)
    {
        ReaderWriterLock.EnterReadLock();
        try
        {
            // Exact InternalId match among the types visible to the user; null when there is none.
            return DeviceTypeNodes.Values.FirstOrDefault(t => t.Entity.InternalId == internalId)?.Entity;
        }
        finally
        {
            ReaderWriterLock.ExitReadLock();
        }
    }

    /// <summary>
    /// Looks only in the type's stored-property profile. With validation on, a property whose type
    /// is in NotAllowedPropertyTypes gives false, but the out parameter still holds it.
    /// </summary>
    public bool TryGetPropertyByDeviceTypeIdAndPropertyId(int deviceTypeId, string propertyId, out ProfileProperty profileProperty, bool validatePropertyTypes = false)
    {
        profileProperty = null;
        ReaderWriterLock.EnterReadLock();
        try
        {
            if (!deviceStoredPropertyProfiles.TryGetValue(deviceTypeId, out ProfileRepresentation representation) ||
                !representation.Properties.TryGetValue(propertyId, out profileProperty) || profileProperty is null)
            {
                return false;
            }
            
            return !validatePropertyTypes || !NotAllowedPropertyTypes.Contains(profileProperty.Type.Type);
        }
        finally
        {
            ReaderWriterLock.ExitReadLock();
        }
    }

    public Dictionary<string, string> GetStoredPropertyNameFromId(IEnumerable<string> storedPropertyIds)
    {
        ReaderWriterLock.EnterReadLock();
        try
        {
            // Keeps only the given ids that start with StoredPropertyPrefix and exist in the flat
            // map, and maps each to the property's Name.
            return deviceProfileProperties.Where(x => storedPropertyIds.Any(y => y.StartsWith(GlobalConstants.StoredPropertyPrefix) && y.Equals(x.Key))).ToDictionary(x => x.Key, x => x.Value.Name);
        }
        finally
        {
            ReaderWriterLock.ExitReadLock();
        }
    }

    public IEnumerable<int> GetProtocolIdsByDeviceTypes(IEnumerable<int> deviceTypeIds)
    {
        // Looks up each type through the GetMany extension and removes repeated protocol ids.
        return deviceTypeIdToProtocolId.GetMany(deviceTypeIds).Distinct();
    }

    public IEnumerable<Action> GetDeviceProfileActions(int deviceTypeId)
    {
        ReaderWriterLock.EnterReadLock();
        try
        {
            // Combines the device-profile actions with the stored-profile actions, cloning each
            // one and dropping events. A type without a device profile gives an empty sequence.
            if (deviceTypeProfiles.TryGetValue(deviceTypeId, out ProfileRepresentation profile))
            {
                IEnumerable<Action> actions = deviceStoredPropertyProfiles.TryGetValue(deviceTypeId, out ProfileRepresentation profileRepresentation)
                    ? profile.Actions.Values.Concat(profileRepresentation.Actions.Values).Select(x => x.Clone())
                    : profile.Actions.Values.Select(x => x.Clone());
                return actions.Where(x => !x.IsEvent);
            }
            return [];
        }
        finally
        {
            ReaderWriterLock.ExitReadLock();
        }
    }

    public IEnumerable<Action> GetDeviceProfileActionsWithoutCloning(int deviceTypeId)
    {
        ReaderWriterLock.EnterReadLock();
        try
        {
            if (deviceTypeProfiles.TryGetValue(deviceTypeId, out ProfileRepresentation profile))
            {
                // Returns the cached device-profile action collection itself, events included and
                // stored actions excluded.
                return profile.Actions.Values;
            }
            return [];
        }
        finally
        {
            ReaderWriterLock.ExitReadLock();
        }
    }

    /// <summary>
    /// The pair means: (-1, true) when no type has that name, (id, true) when the type exists and
    /// is visible, and (-1, false) when it exists but is outside the user's roots. The name match
    /// ignores case.
    /// </summary>
    public (int, bool) GetDeviceTypeIdByName(string name)
    {
        ReaderWriterLock.EnterReadLock();
        try
        {
            DeviceType type = deviceTypeNodeSource.Values.Select(x => x.Entity).FirstOrDefault(type => type.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
            if (type is null)
            {
                return (-1, true);
            }

            return DeviceTypeNodes.ContainsKey(type.Id) ? (type.Id, true) : (-1, false);
        }
        finally
        {
            ReaderWriterLock.ExitReadLock();
        }
    }

    public DeviceType GetRootDeviceType()
    {
        // Goes through FindById, so it returns null when the root is not visible to the current
        // user.
        return FindById(rootDeviceTypeId);
    }

    /// <summary>
    /// A null id falls back to the root type; used as the resolver for the database service.
    /// </summary>
    private DeviceType FindByIdOrGetDefaultRoot(int? deviceTypeId) => FindById(deviceTypeId ?? rootDeviceTypeId);

    private Expression<Func<DeviceType, bool>> GetQueryExpression(string query)
    {
        // A null or empty query gives null, which FindDeviceTypes passes to Paginate as its
        // filter; otherwise both sides are lower-cased.
        return string.IsNullOrEmpty(query) ? null : type => type.Name.ToLower().Contains(query.ToLower());
    }

    /// <summary>
    /// Called with the write lock held. It removes the ids from the flat map and from each listed
    /// type's stored profile, then rebuilds the semantic index.
    /// </summary>
    private void DeleteStoredProfileProperties(List<string> storedPropertyIds, Dictionary<int, List<string>> deviceTypeIdToStoredPropertyIds)
    {
        deviceProfileProperties.RemoveMany(storedPropertyIds);
        foreach (int deviceTypeId in deviceTypeIdToStoredPropertyIds.Keys)
        {
            ModifyDeviceTypeWithStoredPropertyList(deviceTypeId, deviceTypeIdToStoredPropertyIds[deviceTypeId], null, null, true);
        }

        PopulateSemanticTypeToPropertyIdMap();
    }

    private void AddUpdateStoredProfileProperty(int deviceTypeId, ProfileProperty property, Action action)
    {
        // The property must be non-null because its Id keys both the flat map and the stored
        // profile.
        deviceProfileProperties[property.Id] = property;
        ModifyDeviceTypeWithStoredPropertyList(deviceTypeId, [property.Id], property, action, false);
    }

    /// <summary>
    /// Ids that are not in the tree, such as hidden types, are skipped. Deleting removes the given
    /// ids from both Properties and Actions. Adding or updating replaces the property by Id and,
    /// when an action is given, the action by its Id. The entity JSON is re-serialized so it
    /// matches the map entry.
    /// </summary>
    private void ModifyDeviceTypeWithStoredPropertyList(int deviceTypeId, List<string> propertyIds, ProfileProperty property, Action action, bool isDelete)
    {
        deviceTypeNodeSource.TryGetValue(deviceTypeId, out ITreeNode<DeviceType, int> treeNode);

        if (treeNode is not null)
        {
            DeviceType type = treeNode.Entity;
            if (!deviceStoredPropertyProfiles.TryGetValue(deviceTypeId, out ProfileRepresentation profileRepresentation))
            {
                profileRepresentation = new ProfileRepresentation();
            }

            if (isDelete)
            {
                profileRepresentation.Properties.RemoveMany(propertyIds);
                profileRepresentation.Actions.RemoveMany(propertyIds);
            }
            else
            {
                profileRepresentation.Properties[property.Id] = property;
                if (action is not null)
                {
                    profileRepresentation.Actions[action.Id] = action;
                }
            }

            type.StoredPropertyJsonProfile = ProfileRepresentation.Serialize(profileRepresentation);
            deviceStoredPropertyProfiles[deviceTypeId] = profileRepresentation;
            treeNode.UpdateEntity(type);
            deviceTypeNodeSource[deviceTypeId] = treeNode;
        }
    }

    private void BuildSyntheticProperties(Dictionary<string, ProtocolDefinition> protocolDefinitionsByInternalId)
    {
        // Values and Labels come from the same dictionary's Values, so the internal id and the
        // name of each protocol share a position.
        Enum allSupportedProtocolsEnum = new()
        {
            Values = [.. protocolDefinitionsByInternalId.Values.Select(x => x.InternalId)],
            Labels = [.. protocolDefinitionsByInternalId.Values.Select(x => x.Name)]
        };

        SyntheticToProfilePropertyMapper mapper = new(TranslationService, allSupportedProtocolsEnum);

        foreach (string syntheticProperty in PropertyHelper.AllSyntheticPropertyIds)
        {
            ProfileProperty profileProperty = mapper.Map(syntheticProperty);
            // A case that returns null is left out of both maps.
            if (profileProperty is not null)
            {
                syntheticProfileProperties[syntheticProperty] = profileProperty;
            }
        }

        foreach (KeyValuePair<string, ProfileProperty> syntheticProfileProperty in syntheticProfileProperties)
        {
            deviceProfileProperties[syntheticProfileProperty.Key] = syntheticProfileProperty.Value;
        }
    }

    /// <summary>
    /// Clears the index and refills it for every semantic type except None. It reads the device
    /// profiles of the types in deviceTypeIdsHasSemanticProperty, and a property id shared by
    /// several types is listed once per semantic type.
    /// </summary>
    private void PopulateSemanticTypeToPropertyIdMap()
    {
        semanticTypeToPropertyIdMap.Clear();
        foreach (DataPointSemanticType semanticType in System.Enum.GetValues(typeof(DataPointSemanticType)))
        {
            if (semanticType is DataPointSemanticType.None)
            {
                continue;
            }

            HashSet<string> propertyIds = [];
            foreach (int deviceTypeId in deviceTypeIdsHasSemanticProperty)
            {
                if (deviceTypeProfiles.TryGetValue(deviceTypeId, out ProfileRepresentation profile))
                {
                    foreach (KeyValuePair<string, ProfileProperty> propertyKvp in profile.Properties)
                    {
                        if (propertyKvp.Value.SemanticType == semanticType)
                        {
                            propertyIds.Add(propertyKvp.Key);
                        }
                    }
                }
            }
            semanticTypeToPropertyIdMap[semanticType] = [.. propertyIds];
        }
    }

    /// <summary>
    /// Walks from parentId through hidden types to the first type whose profile is not hidden, and
    /// returns null when the chain ends or leaves deviceTypeProfiles. Example: a parent that is
    /// hidden H, whose own parent is visible P, gives P.
    /// </summary>
    private int? GetRealParentId(int? parentId, List<DeviceType> deviceTypes)
    {
        while (parentId.HasValue && deviceTypeProfiles.TryGetValue(parentId.Value, out ProfileRepresentation profile))
        {
            if (!profile.Hide)
            {
                return parentId;
            }
            else
            {
                parentId = deviceTypes.First(type => type.Id == parentId).ParentId;
            }
        }
        return null;
    }

    /// <summary>
    /// One empty profile shared by every virtual OEM group node; its JSON is serialized once for
    /// all of them.
    /// </summary>
    private static readonly ProfileRepresentation VirtualOemGroupDeviceProfile = new();
    private static readonly string VirtualOemGroupDeviceProfileJson = ProfileRepresentation.Serialize(VirtualOemGroupDeviceProfile);

    /// <summary>
    /// A read-only view of the source that keeps nodes whose ancestor set contains one of the
    /// roots, plus OEM group nodes with a visible child. Single-key lookups made before any full
    /// access use a per-key check. Enumeration, Count, Keys and Values build the full filtered
    /// dictionary once.
    /// </summary>
    private class FilteredDictionary : IReadOnlyDictionary<int, ITreeNode<DeviceType, int>>
    {
        private readonly IReadOnlyDictionary<int, ITreeNode<DeviceType, int>> source;
        private readonly IReadOnlyDictionary<int, HashSet<int>> parents;
        private readonly IReadOnlyList<int> roots;

        // Lazy initialise filtered dictionary
        private readonly Lazy<IReadOnlyDictionary<int, ITreeNode<DeviceType, int>>> _filteredCache;

        public FilteredDictionary(IReadOnlyDictionary<int, ITreeNode<DeviceType, int>> source, IReadOnlyDictionary<int, HashSet<int>> parents, IReadOnlyList<int> roots)
        {
            this.source = source;
            this.parents = parents;
            this.roots = roots;
            // Lazy built from a factory uses the default ExecutionAndPublication mode, so the
            // cache is built at most once even when several threads touch it.
            _filteredCache = new(() => PrepareFilteredCache());
        }

        public IEnumerator<KeyValuePair<int, ITreeNode<DeviceType, int>>> GetEnumerator() => _filteredCache.Value.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public int Count => _filteredCache.Value.Count;
        /// <summary>
        /// Once the cache exists it answers; until then, one key is checked against the source
        /// without scanning everything.
        /// </summary>
        public bool ContainsKey(int key)
        {
            if (_filteredCache.IsValueCreated)
            {
                return _filteredCache.Value.ContainsKey(key);
            }

            // Fallback without full enumeration
            return source.TryGetValue(key, out ITreeNode<DeviceType, int> node) && IsVisible(node);
        }

        public bool TryGetValue(int key, out ITreeNode<DeviceType, int> value)
        {
            if (_filteredCache.IsValueCreated)
            {
                return _filteredCache.Value.TryGetValue(key, out value);
            }

            // Fallback
            value = null;
            // On the fallback path value stays null when the key is not visible.
            if (ContainsKey(key))
            {
                value = source[key];
                return true;
            }
            return false;
        }

        public ITreeNode<DeviceType, int> this[int key]
        {
            get
            {
                if (_filteredCache.IsValueCreated)
                {
                    return _filteredCache.Value[key];
                }

                if (ContainsKey(key))
                {
                    return source[key];
                }
                throw new KeyNotFoundException();
            }
        }

        public IEnumerable<int> Keys => _filteredCache.Value.Keys;
        public IEnumerable<ITreeNode<DeviceType, int>> Values => _filteredCache.Value.Values;

        /// <summary>
        /// A node with no ancestor entry is not visible. A node outside the roots is still visible
        /// when it is an OEM group with a visible child, checked recursively. Example: roots [6],
        /// where 6 is a child of OEM node 41 whose ancestors are {41, 2, 1}. Node 41 lacks 6 in its
        /// set, but child 6 has it, so 41 is visible.
        /// </summary>
        private bool IsVisible(ITreeNode<DeviceType, int> node)
        {
            if (parents.TryGetValue(node.Id, out HashSet<int> parentSet))
            {
                if (!HasAnyRoot(parentSet))
                {
                    // Allow OEM group nodes that contain allowed descendants
                    return node.Entity.OemGroup && node.Children?.Any(IsVisible) == true;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// True as soon as one root id is in the set.
        /// </summary>
        private bool HasAnyRoot(HashSet<int> parentSet)
        {
            foreach (int root in roots)
            {
                if (parentSet.Contains(root))
                {
                    return true;
                }
            }
            return false;
        }

        private IReadOnlyDictionary<int, ITreeNode<DeviceType, int>> PrepareFilteredCache()
        {
            Dictionary<int, ITreeNode<DeviceType, int>> result = [];
            foreach (KeyValuePair<int, ITreeNode<DeviceType, int>> kv in source)
            {
                if (IsVisible(kv.Value))
                {
                    result.Add(kv.Key, kv.Value);
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Acts as a visitor: Map hands the id to PropertyHelper.SwitchSyntheticProperty, which calls
    /// the matching Case method, and an unrecognised id reaches Default and throws.
    /// </summary>
    private class SyntheticToProfilePropertyMapper : ISyntheticPropertyVisitor<ProfileProperty>
    {
        private ITranslationService TranslationService;
        private Enum _allSupportedProtocolsEnum;

        public SyntheticToProfilePropertyMapper(ITranslationService translationService, Enum allSupportedProtocolsEnum)
        {
            TranslationService = translationService;
            _allSupportedProtocolsEnum = allSupportedProtocolsEnum;
        }

        public ProfileProperty Map(string propertyId)
        {
            SyntheticToProfilePropertyMapper visitor = this;
            // SwitchSyntheticProperty takes the visitor by ref, so the instance is first copied
            // into a local.
            return PropertyHelper.SwitchSyntheticProperty<ProfileProperty, SyntheticToProfilePropertyMapper>(propertyId, ref visitor);
        }

        public ProfileProperty CaseSyntheticDeviceName()
        {
            return CreateProperty("synthetic#device_name", new ResourceType { Type = PropertyType.@string });
        }

        public ProfileProperty CaseSyntheticDeviceStatus()
        {
            // Unlike connection status, these labels are fixed text and are not translated.
            return CreateProperty("synthetic#device_status", new ResourceType
            {
                Type = PropertyType.@string,
                EnumValues = new Enum
                {
                    Values =
                    {
                        nameof(DeviceStatus.Green),
                        nameof(DeviceStatus.Yellow),
                        nameof(DeviceStatus.Red)
                    },
                    Labels =
                    {
                        "Green",
                        "Yellow",
                        "Red"
                    }
                }
            });
        }

        public ProfileProperty CaseSyntheticActiveIpAddress()
        {
            return CreateProperty("synthetic#active_ip_address", new ResourceType { Type = PropertyType.IpAddress });
        }

        public ProfileProperty CaseSyntheticLastSeenTime()
        {
            return CreateProperty("synthetic#last_seen_time", new ResourceType { Type = PropertyType.datetime });
        }

        public ProfileProperty CaseSyntheticConnectionStatus()
        {
            List<string> values =
            [
                nameof(ConnectionStatus.DeviceOnline),
                nameof(ConnectionStatus.DeviceUnreachable),
                nameof(ConnectionStatus.GatewayNotAvailable),
                nameof(ConnectionStatus.PaRemoved),
                nameof(ConnectionStatus.PaNotConnected),
                nameof(ConnectionStatus.Unknown)
            ];

            // Each label is the translation of its value, or the value itself when no translation
            // exists.
            return CreateProperty("synthetic#connection_status", new ResourceType
            {
                Type = PropertyType.@string,
                EnumValues = new Enum
                {
                    Values = values,
                    Labels = [.. values.Select(key => TranslationService.TryGetTranslatedValue(key, out string value) ? value : key)]
                }
            });
        }

        public ProfileProperty CaseSyntheticLastConnectionCheckTime()
        {
            return CreateProperty("synthetic#last_connection_check_time", new ResourceType { Type = PropertyType.datetime });
        }

        public ProfileProperty CaseSyntheticLastConnectionUpdateTime()
        {
            return CreateProperty("synthetic#last_connection_update_time", new ResourceType { Type = PropertyType.datetime });
        }

        public ProfileProperty CaseSyntheticLastUpdate()
        {
            return CreateProperty("synthetic#last_update", new ResourceType { Type = PropertyType.datetime });
        }

        public ProfileProperty CaseSyntheticApprovalDate()
        {
            return CreateProperty("synthetic#approval_date", new ResourceType { Type = PropertyType.datetime });
        }

        public ProfileProperty CaseSyntheticDiscoverDate()
        {
            return CreateProperty("synthetic#discover_date", new ResourceType { Type = PropertyType.datetime });
        }

        public ProfileProperty CaseSyntheticFullGroupPath()
        {
            return CreateProperty("synthetic#full_group_path", new ResourceType { Type = PropertyType.@string });
        }

        public ProfileProperty CaseSyntheticComplianceStatus()
        {
            return CreateProperty("synthetic#compliance_status", new ResourceType
            {
                Type = PropertyType.@string,
                EnumValues = new Enum
                {
                    Values =
                    {
                        nameof(ComplianceStatus.Pending),
                        nameof(ComplianceStatus.Compliant),
                        nameof(ComplianceStatus.NonCompliant)
                    },
                    Labels =
                    {
                        "Pending",
                        "Compliant",
                        "Non-Compliant"
                    }
                }
            });
        }

        public ProfileProperty CaseSyntheticGroupName()
        {
            // Group name, type name, protocol adapter, instance and protocol names, and the
            // supported protocols list are created with isAnnotation set.
            return CreateProperty("synthetic#group_name", new ResourceType { Type = PropertyType.@string }, true);
        }

        public ProfileProperty CaseSyntheticDeviceTypeName()
        {
            return CreateProperty("synthetic#device_type_name", new ResourceType { Type = PropertyType.@string }, true);
        }

        public ProfileProperty CaseSyntheticProtocolAdapterName()
        {
            return CreateProperty("synthetic#protocol_adapter_name", new ResourceType { Type = PropertyType.@string }, true);
        }

        public ProfileProperty CaseSyntheticProtocolInstanceName()
        {
            return CreateProperty("synthetic#protocol_instance_name", new ResourceType { Type = PropertyType.@string }, true);
        }

        public ProfileProperty CaseSyntheticProtocolName()
        {
            return CreateProperty("synthetic#protocol_name", new ResourceType { Type = PropertyType.@string }, true);
        }

        public ProfileProperty CaseSyntheticActiveProtocol()
        {
            // The allowed values are the protocol enum built in BuildSyntheticProperties.
            return CreateProperty("synthetic#active_protocol", new ResourceType { Type = PropertyType.@string, EnumValues = _allSupportedProtocolsEnum });
        }

        public ProfileProperty CaseSyntheticSupportedProtocols()
        {
            return CreateProperty("synthetic#supported_protocols", new ResourceType { Type = PropertyType.@string, EnumValues = _allSupportedProtocolsEnum }, true);
        }

        public ProfileProperty CaseSyntheticDeviceHistoryRuleId()
        {
            // Returning null keeps this id out of the synthetic property maps.
            return null;
        }

        public ProfileProperty CaseSyntheticNewFirmwareAvailable()
        {
            return CreateProperty("synthetic#new_firmware_available", new ResourceType { Type = PropertyType.boolean });
        }

        public ProfileProperty CaseSyntheticCertValidToUtcWifi()
        {
            return CreateProperty("synthetic#cert_valid_to_wifi", new ResourceType { Type = PropertyType.datetime });
        }

        public ProfileProperty CaseSyntheticCertValidToUtcFilestore()
        {
            return CreateProperty("synthetic#cert_valid_to_filestore", new ResourceType { Type = PropertyType.datetime });
        }

        public ProfileProperty CaseSyntheticCertValidToUtcMqtt()
        {
            return CreateProperty("synthetic#cert_valid_to_mqtt", new ResourceType { Type = PropertyType.datetime });
        }

        public ProfileProperty CaseSyntheticCertValidToUtcEthernet()
        {
            return CreateProperty("synthetic#cert_valid_to_ethernet", new ResourceType { Type = PropertyType.datetime });
        }

        public ProfileProperty CaseSyntheticCertValidToUtcGeneric()
        {
            return CreateProperty("synthetic#cert_valid_to_generic", new ResourceType { Type = PropertyType.datetime });
        }

        public ProfileProperty CaseSyntheticCertValidToUtcDeviceRegistry()
        {
            return CreateProperty("synthetic#cert_valid_to_deviceregistry", new ResourceType { Type = PropertyType.datetime });
        }

        public ProfileProperty CaseSyntheticCertValidToUtcHttpServer()
        {
            return CreateProperty("synthetic#cert_valid_to_httpserver", new ResourceType { Type = PropertyType.datetime });
        }

        public ProfileProperty CaseSyntheticLinkedPrinterId()
        {
            return CreateProperty("synthetic#linked_printer_id", new ResourceType { Type = PropertyType.@string });
        }

        public ProfileProperty CaseSyntheticLinkedPrinterName()
        {
            return CreateProperty("synthetic#linked_printer_name", new ResourceType { Type = PropertyType.@string });
        }

        public ProfileProperty CaseSyntheticLinkedAgentId()
        {
            return CreateProperty("synthetic#linked_agent_id", new ResourceType { Type = PropertyType.@string });
        }

        public ProfileProperty CaseSyntheticLinkedAgentName()
        {
            return CreateProperty("synthetic#linked_agent_name", new ResourceType { Type = PropertyType.@string });
        }

        /// <summary>
        /// Name and LongName both receive whatever the translation service gives for the id,
        /// whether or not a translation was found. Every synthetic property is marked inherited and
        /// without conversion.
        /// </summary>
        private ProfileProperty CreateProperty(string id, ResourceType resourceType, bool isAnnotation = false)
        {
            TranslationService.TryGetTranslatedValue(id, out string translatedValue);
            return new ProfileProperty
            {
                Id = id,
                Name = translatedValue,
                LongName = translatedValue,
                Type = resourceType,
                IsInherited = true,
                HasConversion = false,
                IsAnnotation = isAnnotation
            };
        }

        public ProfileProperty Default()
        {
            // Reached for an id SwitchSyntheticProperty does not recognise; the exception
            // propagates out of BuildSyntheticProperties and stops the load.
            throw new Exception("Could not find the property id");
        }
    }
}
