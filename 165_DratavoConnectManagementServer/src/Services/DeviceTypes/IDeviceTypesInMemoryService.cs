using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;
using Dratavo.Connect.SemanticEngine.Parser;
using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.Connect.ManagementServer.Services.DeviceTypes
{
    /// <summary>
    /// Provides the ability to find <see cref="DeviceType"/> in memory.
    /// </summary>
    public interface IDeviceTypesInMemoryService : IDevicePropertyTypeResolver
    {
        /// <summary>
        /// Loads the Device Types from the database into the memory.
        /// </summary>
        void LoadDeviceTypesFromDatabase();

        /// <summary>
        /// Gets the DeviceType in memory with the specified Id.
        /// </summary>
        /// <param name="deviceTypeId">The Id of the Device Type to find.</param>
        /// <param name="onlyActivated">Optional. Whether to only return activated types or even deactivated should be taken into account</param>
        /// <returns>The found DeviceType. Null if there is no Device Type with the specified Id.</returns>
        DeviceType FindById(int? deviceTypeId, bool? onlyActivated = default);

        /// <summary>
        /// Gets the DeviceTypes in memory with the specified Ids.
        /// </summary>
        /// <param name="deviceTypeIds">The Ids of the DeviceTypes to find.</param>
        /// <param name="onlyActivated">Optional. Whether to only return activated types or even deactivated should be taken into account</param>
        /// <returns>The found DeviceType instances, if any.</returns>
        IReadOnlyList<DeviceType> FindByIds(IEnumerable<int> deviceTypeIds, bool? onlyActivated = default);

        /// <summary>
        /// Gets the DeviceTypes with the specified internal IDs.
        /// </summary>
        /// <param name="internalIds">The internal IDs to find.</param>
        /// <returns>The found DeviceTypes.</returns>
        IEnumerable<DeviceType> FindByInternalIds(IEnumerable<string> internalIds);

        /// <summary>
        /// Retrieves the device types through users access/visibility (permissions)
        /// </summary>
        /// <param name="name">Optional. Filter by name </param>
        /// <returns>The found DeviceTypes that visible by the specified user.</returns>
        IEnumerable<DeviceType> QueryByName(string name);

        /// <summary>
        /// Gets an abstract<see cref="DeviceType"/> with the internal ID specified.
        /// </summary>
        /// <param name="internalId">The internal ID of the DeviceType.</param>
        /// <returns>The found DeviceType.</returns>
        DeviceType FindByInternalId(string internalId);

        /// <summary>
        /// Gets the parent device types from the in-memory the versions from database of the specified deviceTypeId
        /// </summary>
        /// <param name="deviceTypeId">The Device Type identifier to find parents of.</param>
        /// <returns>The list of the Device Type's parents</returns>
        List<DeviceType> GetParentTypes(int deviceTypeId);

        /// <summary>
        /// Gets the parent device type id from the in-memory the versions from database of the specified deviceTypeId
        /// </summary>
        /// <param name="deviceTypeId">The Device Type identifier to find a parent of.</param>
        /// <returns>The list of the Device Type's parents</returns>
        List<int> GetParentTypeIds(int deviceTypeId);

        /// <summary>
        /// Retrieves the device type and its descendants
        /// </summary>
        /// <param name="deviceTypeId">The Device Type identifier to find derived of.</param>
        /// <param name="onlyNonAbstract">Filters out abstract types when enabled</param>
        /// <returns>The list of the Device Type's descendants</returns>
        List<int> GetDerivedTypeIds(int deviceTypeId, bool onlyNonAbstract);

        /// <summary>
        /// Retrieves the list of active device types in memory belonging to the Device Type specified, meaning itself and all its descendants
        /// </summary>
        /// <param name="deviceTypId">The Device Type identifier to find active descendants of.</param>
        /// <returns>The list of the Device Type's descendants</returns>
        List<int> GetDerivedActiveTypeIds(int deviceTypId);

        /// <summary>
        /// Retrieves this type and its descendants, excluding abstract types.
        /// </summary>
        /// <param name="deviceTypeId">The Device Type identifier to find active descendants of.</param>
        /// <returns>The list of the Device Type's non-abstract descendants</returns>
        List<int> GetNonAbstractDerivedTypeIds(int deviceTypeId);

        /// <summary>
        /// Gets an dictionary of non abstract device types in memory having their id as the keys and the corresponding DeviceType as the Value
        /// with the specified string inside of their name.
        /// </summary>
        /// <param name="name">A string that the found device type names should contain.</param>
        /// <returns>A dictionary of the found device types with their id as the keys and the corresponding DeviceType as the Value.</returns>
        IDictionary<int, DeviceType> GetNonAbstractTypesDictionary(string? name);

        /// <summary>
        /// Gets an <see cref="IReadOnlyList{ProfileProperty}"/> of the synthetic device properties in memory.
        /// </summary>
        /// <returns>An <see cref="IReadOnlyList{ProfileProperty}"/> of the synthetic device properties in memory.</returns>
        List<ProfileProperty> GetSyntheticProfileProperties();

        /// <summary>
        /// Gets the instance of the specified profile property and all its base profile properties in memory.
        /// </summary>
        /// <param name="profilePropertyId">The profile property id.</param>
        /// <returns>Profile property</returns>
        ProfileProperty GetProfilePropertyById(string profilePropertyId);

        /// <summary>
        /// Get all properties with the same semantic type
        /// </summary>
        /// <param name="semanticType">Semantic Type of the properties you want to get</param>
        /// <returns>List of properties that share that Semantic Type</returns>
        IEnumerable<string> GetPropertyIdsBySemanticType(DataPointSemanticType semanticType);

        /// <summary>
        /// Get all properties which have any of the given semantic types
        /// </summary>
        /// <param name="semanticTypes">Semantic Types of the properties you want to get</param>
        /// <returns>List of properties which have the given Semantic Types</returns>
        IEnumerable<string> GetPropertyIdsBySemanticType(DataPointSemanticType[] semanticTypes);

        /// <summary>
        /// Get all the Device Type properties with the same semantic type
        /// </summary>
        /// <param name="deviceTypeId">Device Type ID</param>
        /// <param name="semanticType">Semantic Type of the properties you want to get</param>
        /// <returns>List of properties that share that Semantic Type</returns>
        IEnumerable<string> GetPropertyIdsBySemanticType(int deviceTypeId, DataPointSemanticType semanticType);

        /// <summary>
        /// Get the property by device type Id and a semantic type
        /// </summary>
        /// <param name="deviceTypeId">Device Type ID</param>
        /// <param name="semanticType">Semantic Type of the property you want to get</param>
        /// <returns>The property with that Semantic Type for that Device Type or null if not found</returns>
        string GetPropertyIdBySemanticType(int deviceTypeId, DataPointSemanticType semanticType);

        /// <summary>
        /// Gets all device type ids existing in the cache.
        /// </summary>
        /// <param name="onlyActive">Whether only active types should be fetched</param>
        IEnumerable<int> GetAllDeviceTypeIds(bool onlyActive = false);

        /// <summary>
        /// Gets whether the device type has a semantic property
        /// </summary>
        /// <param name="deviceTypeId">Device Type Id of the device type to inspect</param>
        bool HasSemanticProperty(int? deviceTypeId);

        /// <summary>
        /// Fetches the in-memory, stored properties for a given device type version
        /// </summary>
        /// <param name="deviceTypeId">Device Type Id</param>
        Dictionary<string, ProfileProperty> FindStoredPropertiesByDeviceTypeId(int? deviceTypeId);

        /// <summary>
        /// Gets all devices that derive directly from another device type but don't have a parent device type
        /// </summary>
        List<int> GetDerivedTypeIdsWithoutParent(int deviceTypeId, bool onlyNonAbstract = false);

        /// <summary>
        /// Get a Profile representation of the specified Device Type (independently of the context header or specified one)
        /// </summary>
        /// <param name="deviceTypeId">The Device Type identifier</param>
        /// <param name="includeStoredProperties">Whether to include the stored properties</param>
        ProfileRepresentation GetDeviceTypeProfile(int deviceTypeId, bool includeStoredProperties = false);

        /// <summary>
        /// Finds all the properties in the memory that has the same semantic type as property with the given id
        /// </summary>
        /// <param name="propertyId">The property identifier</param>
        List<string> FindAllPropertiesWithSameSemanticType(string propertyId);

        /// <summary>
        /// Make all devices that are not certified by the certifiedDevices list deactivate
        /// </summary>
        /// <param name="certifiedDevices">The device types ids that will not be deactivated</param>
        void DeactivateNonCertifiedDeviceTypes(IEnumerable<int> certifiedDevices);

        /// <summary>
        /// Try to get a <see cref="ProfileProperty"/> for a <see cref="DeviceType"/> by an Id.
        /// </summary>
        /// <param name="deviceTypeId">The Id of the <see cref="DeviceType"/>.</param>
        /// <param name="propertyId">The Id of the <see cref="ProfileProperty"/>.</param>
        /// <param name="profileProperty">The found <see cref="ProfileProperty"/>.</param>
        /// <param name="validatePropertyTypes">Whether to check if the profileProperty is found as an object of an appropriate type</param>
        /// <returns>True if successfully found. Otherwise false.</returns>
        bool TryGetPropertyByDeviceTypeIdAndPropertyId(int deviceTypeId, string propertyId, out ProfileProperty? profileProperty, bool validatePropertyTypes = false);

        /// <summary>
        /// Gets the Device Types in memory greater than a specific Id, sorted and paginated.
        /// </summary>
        /// <param name="isAbstract">Whether to filter results by abstract types</param>
        /// <param name="query">Text to search in the Device Type's names.</param>
        /// <param name="sortProperty">Sorting property.</param>
        /// <param name="sortAsc">Ascending(true) or descending(false).</param>
        /// <param name="skip">Number of records to skip.</param>
        /// <param name="take">Number of records to take.</param>
        /// <returns>The paginated list of Device Types.</returns>
        PaginatedItems<DeviceType> FindDeviceTypes(bool? isAbstract, string? query, string? sortProperty, bool sortAsc, int skip, int take);

        /// <summary>
        /// Returns all device type ids in the cache that have a property with the given semantic type
        /// </summary>
        /// <param name="semanticTypePredicate">A semantic type value</param>
        /// <param name="rootDeviceTypeIds">Root device type ids, for which we want to search their hierarchies</param>
        /// <returns>The ids of the found Device Types.</returns>
        IReadOnlyCollection<int> FindDeviceTypeIdsByPropertySemanticTypes(
            Predicate<DataPointSemanticType> semanticTypePredicate, IReadOnlyCollection<int> rootDeviceTypeIds);

        /// <summary>
        /// Get only active non abstract device types by input internal name for searching.
        /// </summary>
        /// <param name="internalIds">The internal IDs of the device types to find.</param>
        /// <returns>List of DeviceType</returns>
        IEnumerable<DeviceType> FindNonAbstractActiveTypesByInternalIds(IEnumerable<string> internalIds);

        /// <summary>
        /// Checks whether that any at least one of a set of Device Types is not activated.
        /// </summary>
        /// <param name="deviceTypeIds">Ids to verify</param>
        bool HaveAnyInactivatedType(IEnumerable<int> deviceTypeIds);

        /// <summary>
        /// Provides an enumerable over all the item stored in this instance.
        /// </summary>
        /// <returns>Enumerable with all items in the cache</returns>
        public IEnumerable<DeviceType> GetAll();

        /// <summary>
        /// Filters out the items in this instance according to a predicate function.
        /// </summary>
        /// <param name="predicate">Entry filter predicate</param>
        IReadOnlyList<DeviceType> Filter(Func<DeviceType, bool> predicate);

        /// <summary>
        /// Filters out the items in this instance according to a predicate function and applies a selector before yielding them.
        /// </summary>
        /// <param name="predicate">Entry filter predicate</param>
        /// <param name="selector">Entry selector</param>
        /// <typeparam name="T">Return type</typeparam>
        IReadOnlyList<T> Filter<T>(Func<DeviceType, bool> predicate, Func<DeviceType, T> selector);

        /// <summary>
        /// Adds a DB device type specific stored property
        /// Generates the delta instructions for set of stored properties has been added or modified,
        /// sends the instruction to backend, the backend sends the instruction to all devices.
        /// UI partially handled the dependencies between SBSs since that isn't a strict requirement from the protocol
        /// </summary>
        /// <param name="dbContext">Database context</param>
        /// <param name="storedProperty">Created stored property</param>
        /// <param name="storedPropertyDeviceTypes">Created stored device types entities</param>
        /// <param name="deviceTypeIdToProfileRepresentationMap">Map of <see cref="DeviceType.Id"/>-&gt;<see cref="ProfileRepresentation"/> to aid in fetching most device type info in bulk</param>
        Task<StoredProperty> AddStoredPropertyAsync(
            ApplicationDbContext dbContext,
            StoredProperty storedProperty,
            List<StoredPropertyDeviceType> storedPropertyDeviceTypes,
            Dictionary<int, ProfileRepresentation> deviceTypeIdToProfileRepresentationMap);

        /// <summary>
        /// Adds a root stored property (affecting all device types, as it is inherited by the base device type)
        /// </summary>
        /// <param name="dbContext">Database context</param>
        /// <param name="propertyId">Unique property identifier</param>
        /// <param name="profileProperty">Profile property</param>
        /// <param name="storedProperty">The new stored property entity to be added</param>
        /// <param name="storedPropertyDeviceGroupAttribute">The new stored property device group entity to be added, if any</param>
        Task<StoredProperty> AddRootStoredPropertyAsync(
            ApplicationDbContext dbContext,
            string propertyId,
            ProfileProperty profileProperty,
            StoredProperty storedProperty,
            StoredPropertyDeviceGroupAttribute? storedPropertyDeviceGroupAttribute);

        /// <summary>
        /// Updates the database and memory with the data from a stored property generated by the Stored Property Manager
        /// </summary>
        /// <param name="dbContext">Database context</param>
        /// <param name="existingStoredProperty">Old stored property</param>
        /// <param name="storedProperty">New stored property</param>
        /// <param name="storedPropertyDeviceTypes">Device types afffected</param>
        /// <param name="profileRepresentation">The device type profile update</param>
        /// <param name="childDeviceTypeIdsMap">Important when the stored properties were updated at root level</param>
        /// <returns>Whether the changes require an update to take place to apply changes</returns>
        Task<List<int>> UpdateStoredPropertyAsync(
                                            ApplicationDbContext dbContext,
                                            StoredProperty existingStoredProperty,
                                            StoredProperty storedProperty,
                                            List<StoredPropertyDeviceType> storedPropertyDeviceTypes,
                                            ProfileRepresentation profileRepresentation,
                                            Dictionary<int, List<int>> childDeviceTypeIdsMap);

        /// <summary>
        /// Updates a root-level stored property. Changes will or may propagate to all existing or new device types
        /// </summary>
        /// <param name="dbContext">Database context</param>
        /// <param name="existingStoredProperty">Old stored property entity</param>
        /// <param name="storedProperty">Updated stored property entity</param>
        /// <param name="profileProperty">Profile property</param>
        /// <param name="storedPropertyDeviceGroupAttribute">Updated stored property device group, if any</param>
        /// <returns>Device Type IDs that the command was applied to</returns>
        /// <remarks>
        /// Root stored properties take precedence over child-scoped ones, but not over protocol instance-level values.
        /// Descendants with overlapping local stored properties will not inherit this value, as they override it.
        /// If this property is removed, properties with the same name in descendants could get activated.
        /// </remarks>
        Task<int> UpdateRootStoredPropertyAsync(
            ApplicationDbContext dbContext,
            StoredProperty existingStoredProperty,
            StoredProperty storedProperty,
            ProfileProperty profileProperty,
            StoredPropertyDeviceGroupAttribute? storedPropertyDeviceGroupAttribute);

        /// <summary>
        /// Get a single stored property joined with all the ids of its device types from the database using the stored property's id and the device type ids
        /// </summary>
        /// <param name="databaseContext">Database context</param>
        /// <param name="id">Stored property id</param>
        Task<StoredPropertyContainer?> GetStoredPropertyFromDbByIdAsync(
                                                            ApplicationDbContext databaseContext,
                                                            int id);

        /// <summary>
        /// Get all or a certain property which has its id in the passed collection joined with all the ids of its device types from the database using any(if provided) a property ids and device type filter.
        /// </summary>
        /// <param name="databaseContext">Database context</param>
        /// <param name="ids">Stored property ids</param>
        Task<Dictionary<string, IEnumerable<int>>> GetStoredPropertyIdToDeviceTypeIdsFromDbAsync(
                                                                                    ApplicationDbContext databaseContext,
                                                                                    List<int> ids);

        /// <summary>
        /// Updates the device group stored properties. It will handle the delete stored properties.
        /// </summary>
        /// <param name="dbContext">Database Context</param>
        /// <param name="storedPropertyIdToDeviceTypeIds">Stored property Ids to be deleted</param>
        Task DeleteStoredPropertiesFromDbAndMemoryAsync(ApplicationDbContext dbContext, Dictionary<string, IEnumerable<int>> storedPropertyIdToDeviceTypeIds);

        /// <summary>
        /// Get the ids and property ids of every stored property of one kind (device group or device type) from the database.
        /// </summary>
        /// <param name="databaseContext">Database context</param>
        /// <param name="isDeviceGroupStoredProperty">Device group properties instead of device type properties</param>
        /// <param name="includeExpressionBasedProperties">Whether properties calculated from an expression are included</param>
        /// <param name="managedPropertyIds">If given, only the stored properties with these ids</param>
        Task<List<(int Id, string PropertyId)>> GetIdPropertyIdListByPropertyTypeAsync(ApplicationDbContext databaseContext,
            bool isDeviceGroupStoredProperty, bool includeExpressionBasedProperties, int[]? managedPropertyIds);

        /// <summary>
        /// Get the ids of the device types a stored property is defined on from the database.
        /// </summary>
        /// <param name="databaseContext">Database context</param>
        /// <param name="propertyId">Stored property's property id</param>
        Task<List<int>> GetDeviceTypeIdsFromDbAsync(ApplicationDbContext databaseContext, string propertyId);

        /// <summary>
        /// Deletes the stored properties with the given property ids from the database and from memory, as the id-based delete does.
        /// </summary>
        /// <param name="dbContext">Database Context</param>
        /// <param name="propertyIds">Property ids of the stored properties to delete</param>
        Task DeleteAllStoredPropertiesFromDbAndMemoryAsync(ApplicationDbContext dbContext, List<string> propertyIds);

        /// <summary>
        /// Get all the stored properties and their respective device type ids from the database who's device type ids match any of the requested subset of device type Ids, ordered by stored property id paginated.
        /// </summary>
        /// <param name="databaseContext">Database Context</param>
        /// <param name="deviceTypeIdDict">A dictionary of device type ids to all their descendant ids including itself, that are used to match the device type ids of the stored property. Key: device Type Id, Value: List of the types own id and its descendants</param>
        /// <param name="query">Property name or id. It's the part of the name or id that the returned properties should contain</param>
        /// <param name="sortProperty">Can be StoredPropertyId, StoredPropertyValue or StoredPropertyDisplayName.</param>
        /// <param name="type">Server, database or group</param>
        /// <param name="sortAsc">If ascending sort by sortProperty or not</param>
        /// <param name="skip">Number of records to skip.</param>
        /// <param name="take">Number of records to take.</param>
        /// <param name="returnIntersection">Whether the common properties between the requested device types should be returned, otherwise return all stored properties for the requested device types</param>
        Task<PaginatedItems<StoredPropertyView>> GetStoredPropertiesFromDbAsync(ApplicationDbContext databaseContext,
                                                                                Dictionary<int, List<int>> deviceTypeIdDict,
                                                                                string query,
                                                                                string sortProperty,
                                                                                                                StoredPropertyTypeEnum type,
                                                                                                                bool sortAsc,
                                                                                                                int skip,
                                                                                                                int take,
                                                                                                                bool returnIntersection);

        /// <summary>
        /// Updates the Deactivated property of the list of device types received.
        /// </summary>
        /// <param name="context">The database context.</param>
        /// <param name="deviceTypeIds">List of device type ids</param>
        /// <param name="deactivated">The Deactivated property which should be set as.</param>
        void UpdateDeviceTypesDeactivated(ApplicationDbContext context, IEnumerable<int> deviceTypeIds, bool deactivated);

        /// <summary>
        /// Gets the stored property name for a list of stored property ids
        /// </summary>
        /// <param name="storedPropertyIds">List of stored property ids</param>
        Dictionary<string, string> GetStoredPropertyNameFromId(IEnumerable<string> storedPropertyIds);

        /// <summary>
        /// Gets the device types that are not in the list of device type ids received as parameter. 
        /// It will just return the device type id, name and id.
        /// </summary>
        /// <param name="selectedDeviceTypeIds">List of device type ids</param>
        /// <param name="startFrom">Lowest device type Id</param>
        IEnumerable<DeviceType> GetDeviceTypesNotInList(IReadOnlyList<int> selectedDeviceTypeIds,
                                                        int startFrom = 1);

        /// <summary>
        /// Get the list of protocol id's that contain any of the device type id from the device type id list.
        /// </summary>
        /// <param name="deviceTypeIds">List of device type Ids</param>
        IEnumerable<int> GetProtocolIdsByDeviceTypes(IEnumerable<int> deviceTypeIds);

        /// <summary>
        /// Gets GroupCommand Actions from the device profile.
        /// </summary>
        /// <param name="deviceTypeId">Device Type identifier</param>
        IEnumerable<Action> GetDeviceProfileActions(int deviceTypeId);

        /// <summary>
        /// Gets GroupCommand Actions from the device profile.
        /// </summary>
        /// <param name="deviceTypeId">Device Type identifier</param>
        IEnumerable<Action> GetDeviceProfileActionsWithoutCloning(int deviceTypeId);

        /// <summary>
        /// Gets a device type id by its name
        /// </summary>
        /// <param name="name">Device type name</param>
        (int DeviceTypeId, bool Found) GetDeviceTypeIdByName(string name);

        /// <summary>
        /// Gets device type property(ProfileProperty) from profile representation by property name
        /// </summary>
        IEnumerable<ProfileProperty> GetDeviceTypePropertyByName(int deviceTypeId, string propName);

        /// <summary>
        /// Gets a property based on its name from all group level profiles
        /// </summary>
        /// <param name="propertyName">Property name</param>
        ProfileProperty? GetGroupLevelStoredPropertyByName(string propertyName);

        /// <summary>
        /// Adds multiple stored properties in its respective device type profiles
        /// Generates the delta instructions for set of stored properties has been added or modified,
        /// sends the instruction to backend, the backend sends the instruction to all devices.
        /// UI partially handled the dependencies between SBSs since that isn't a strict requirement from the protocol
        /// </summary>
        /// <param name="dbContext">Database context</param>
        /// <param name="items">Items to create</param>
        Task<List<StoredProperty>> AddStoredPropertyAsync(
                                                        ApplicationDbContext dbContext,
                                                        List<StoredPropertiesBatchCreateDto> items);

        /// <summary>
        /// Returns the root of the device type hierarchy from the in-memory cache. Root stored
        /// properties are inherited by every device type from this base type. The return type is
        /// not nullable, so callers do not null-check it.
        /// </summary>
        DeviceType GetRootDeviceType();

        /// <summary>
        /// Checks if the device types in an array of device types instances have properties in the system.
        /// </summary>
        /// <param name="deviceTypeIds"> Device type IDs to check</param>
        /// <param name="propertyName">Property name to find</param>
        /// <returns>Boolean whether any property with this name its found in the device types, if it finds
        /// more than one, it will respond false.</returns>
        bool PropertyExistsOnDeviceType(int[] deviceTypeIds, string propertyName, string propertyId, string[] propertyIdsToIgnore);

        /// <summary>
        /// Checks if property exists on any device type or any local profile type in the system.
        /// </summary>
        /// <param name="propertyName">Property name to find</param>
        /// <returns>Boolean whether any property with this name its found on any device type or any local profile type</returns>
        bool PropertyExistsOnAnyDeviceType(string propertyName, string propertyId);
    }
}
