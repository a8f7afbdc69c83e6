/*
 * Declares a device type store that can also resolve device property types, through its base
 * interface. Lookups by id, internal id, name, type hierarchy and semantic property type take no
 * database context. The stored-property methods and UpdateDeviceTypesDeactivated take the caller's
 * ApplicationDbContext, and the delete method is named for both the database and memory. Several
 * lookups accept an optional flag that restricts results to activated or active types.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

using Dratavo.IoT.Common.Definitions;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;
using Dratavo.IoT.ProtocolDefinitions.Models.Profile;
using Dratavo.IoT.SemanticEngine.Parser;

namespace Dratavo.IoT.ManagementServer.Services.DeviceTypes
{
    public interface IDeviceTypesInMemoryService : IDevicePropertyTypeResolver
    {
        void LoadDeviceTypesFromDatabase();

        /// <summary>
        /// deviceTypeId is nullable, and onlyActivated is a nullable bool that defaults to null, so
        /// callers can pass null as well as true or false.
        /// </summary>
        DeviceType FindById(int? deviceTypeId, bool? onlyActivated = null);
        IReadOnlyList<DeviceType> FindByIds(IEnumerable<int> deviceTypeIds, bool? onlyActivated = null);
        IEnumerable<DeviceType> FindByInternalIds(IEnumerable<string> internalIds);
        IEnumerable<DeviceType> QueryByName(string name);
        DeviceType FindByInternalId(string internalId);
        List<DeviceType> GetParentTypes(int deviceTypeId);
        List<int> GetParentTypeIds(int deviceTypeId);
        /// <summary>
        /// This is one of three derived-type lookups: this one takes the non-abstract filter as a
        /// flag, while the next two take only the type id.
        /// </summary>
        List<int> GetDerivedTypeIds(int deviceTypeId, bool onlyNonAbstract);
        List<int> GetDerivedActiveTypeIds(int deviceTypId);
        List<int> GetNonAbstractDerivedTypeIds(int deviceTypeId);
        IDictionary<int, DeviceType> GetNonAbstractTypesDictionary(string name);
        List<ProfileProperty> GetSyntheticProfileProperties();
        ProfileProperty GetProfilePropertyById(string profilePropertyId);
        /// <summary>
        /// The overloads accept a single semantic type, an array of semantic types, or a semantic
        /// type within one device type id. The singular GetPropertyIdBySemanticType returns one
        /// string instead of a sequence.
        /// </summary>
        IEnumerable<string> GetPropertyIdsBySemanticType(DataPointSemanticType semanticType);
        IEnumerable<string> GetPropertyIdsBySemanticType(DataPointSemanticType[] semanticTypes);
        IEnumerable<string> GetPropertyIdsBySemanticType(int deviceTypeId, DataPointSemanticType semanticType);
        string GetPropertyIdBySemanticType(int deviceTypeId, DataPointSemanticType semanticType);
        IEnumerable<int> GetAllDeviceTypeIds(bool onlyActive = false);
        bool HasSemanticProperty(int? deviceTypeId);
        Dictionary<string, ProfileProperty> FindStoredPropertiesByDeviceTypeId(int? deviceTypeId);
        List<int> GetDerivedTypeIdsWithoutParent(int deviceTypeId, bool onlyNonAbstract);
        ProfileRepresentation GetDeviceTypeProfile(int deviceTypeId, bool includeStoredProperties = false);
        List<string> FindAllPropertiesWithSameSemanticType(string propertyId);
        void DeactivateNonCertifiedDeviceTypes(IEnumerable<int> certifiedDevices);
        /// <summary>
        /// Follows the Try pattern: the bool result says whether profileProperty was produced, and
        /// validatePropertyTypes defaults to false.
        /// </summary>
        bool TryGetPropertyByDeviceTypeIdAndPropertyId(int deviceTypeId, string propertyId, out ProfileProperty profileProperty, bool validatePropertyTypes = false);
        /// <summary>
        /// Performs a paged search. isAbstract is nullable, query is free text, and sorting and
        /// paging use the same sortProperty, sortAsc, skip and take shape as the license listing.
        /// </summary>
        PaginatedItems<DeviceType> FindDeviceTypes(bool? isAbstract, string query,
            string sortProperty, bool sortAsc, int skip, int take);
        /// <summary>
        /// The semantic condition is passed as a Predicate over DataPointSemanticType rather than
        /// as a fixed value, together with a collection of root device type ids, and the method
        /// returns a collection of matching type ids.
        /// </summary>
        IReadOnlyCollection<int> FindDeviceTypeIdsByPropertySemanticTypes(
            System.Predicate<DataPointSemanticType> semanticTypePredicate,
            IReadOnlyCollection<int> rootDeviceTypeIds);
        IEnumerable<DeviceType> FindNonAbstractActiveTypesByInternalIds(IEnumerable<string> internalIds);
        bool HaveAnyInactivatedType(IEnumerable<int> deviceTypeIds);
        IEnumerable<DeviceType> GetAll();

        /// <summary>
        /// Takes the new stored property, its device type links and a map from device type id to
        /// profile representation, and returns the stored property as a task result.
        /// </summary>
        Task<StoredProperty> AddStoredPropertyAsync(ApplicationDbContext dbContext, StoredProperty storedProperty,
            List<StoredPropertyDeviceType> storedPropertyDeviceTypes, Dictionary<int,
            ProfileRepresentation> deviceTypeIdToProfileRepresentationMap);

        Task<StoredProperty> AddRootStoredPropertyAsync(ApplicationDbContext dbContext, string propertyId, ProfileProperty profileProperty,
            StoredProperty storedProperty, StoredPropertyDeviceGroupAttribute storedPropertyDeviceGroupAttribute);

        Task<StoredPropertyContainer> GetStoredPropertyFromDbByIdAsync(ApplicationDbContext databaseContext, int id);

        Task<Dictionary<string, IEnumerable<int>>> GetStoredPropertyIdToDeviceTypeIdsFromDbAsync(ApplicationDbContext databaseContext,
            List<int> ids);

        /// <summary>
        /// Receives both the existing and the incoming StoredProperty plus a map from each device
        /// type id to a list of child device type ids, and returns a list of ints.
        /// </summary>
        Task<List<int>> UpdateStoredPropertyAsync(ApplicationDbContext dbContext, StoredProperty existingStoredProperty,
            StoredProperty storedProperty, List<StoredPropertyDeviceType> storedPropertyDeviceTypes,
            ProfileRepresentation profileRepresentation, Dictionary<int, List<int>> childDeviceTypeIdsMap);

        Task<int> UpdateRootStoredPropertyAsync(ApplicationDbContext dbContext,
            StoredProperty existingStoredProperty, StoredProperty storedProperty, ProfileProperty profileProperty,
            StoredPropertyDeviceGroupAttribute storedPropertyDeviceGroupAttribute);

        /// <summary>
        /// The map from stored property id to device type ids has the same shape as the result of
        /// GetStoredPropertyIdToDeviceTypeIdsFromDbAsync, so that result can be passed in directly.
        /// </summary>
        Task DeleteStoredPropertiesFromDbAndMemoryAsync(ApplicationDbContext dbContext, Dictionary<string, IEnumerable<int>> storedPropertyIdToDeviceTypeIds);

        /// <summary>
        /// Takes the stored properties' own query, sort and paging arguments, with deviceTypeIdDict
        /// mapping each device type id to a list of ints and returnIntersection as a flag over it.
        /// </summary>
        Task<PaginatedItems<StoredPropertyView>> GetStoredPropertiesFromDbAsync(ApplicationDbContext databaseContext, Dictionary<int, List<int>> deviceTypeIdDict,
            string query, string sortProperty, bool sortAsc, int skip, int take, bool returnIntersection);
        void UpdateDeviceTypesDeactivated(ApplicationDbContext context, IEnumerable<int> deviceTypeIds, bool deactivated);
        Dictionary<string, string> GetStoredPropertyNameFromId(IEnumerable<string> storedPropertyIds);

        /// <summary>
        /// startFrom defaults to 1 when the caller leaves it out.
        /// </summary>
        IEnumerable<DeviceType> GetDeviceTypesNotInList(IReadOnlyList<int> selectedDeviceTypeIds, int startFrom = 1);

        IEnumerable<int> GetProtocolIdsByDeviceTypes(IEnumerable<int> deviceTypeIds);
        /// <summary>
        /// Has the same signature as the next member; the two differ only in the cloning that the
        /// second one's name leaves out.
        /// </summary>
        IEnumerable<Action> GetDeviceProfileActions(int deviceTypeId);
        IEnumerable<Action> GetDeviceProfileActionsWithoutCloning(int deviceTypeId);
        int GetDeviceTypeIdByName(string name);
        IEnumerable<ProfileProperty> GetDeviceTypePropertyByName(int deviceTypeId, string propName);
    }
}
