/*
 * Answers the questions a rule validator asks: whether devices, device types, device groups,
 * properties, actions and events exist, and what type a property has. Each answer is passed on to
 * the devices database service, the in-memory device types, the profile parser or the property
 * service. Overloads without a context create one from the factory and call the overload that
 * takes a context. Property checks follow one chain: device type, then its profile, then the
 * property's PropertyType, then a CLR Type through TypeConverter. Names with the "synthetic#"
 * prefix are checked against the synthetic profile properties instead of a device profile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ManagementServer.Services.Profiles;
using Dratavo.Connect.ManagementServer.Services.Properties;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;

namespace Dratavo.Connect.ManagementServer.Services.Rules
{
    public class RuleValidationProxyService : IRuleValidationProxyService
    {
        public RuleValidationProxyService(IMsDbContextFactory dbContextFactory, IDevicesDatabaseService devicesDatabaseService, IProfileAndStateParserService profileAndStateParserService, IPropertyService propertyService, IDeviceGroupService deviceGroupService, IDeviceTypesInMemoryService deviceTypesInMemoryService)
        {
            Factory = dbContextFactory;
            DevicesDatabaseService = devicesDatabaseService;
            ProfileAndStateParserService = profileAndStateParserService;
            PropertyService = propertyService;
            DeviceGroupService = deviceGroupService;
            DeviceTypesInMemoryService = deviceTypesInMemoryService;
        }

        private IMsDbContextFactory Factory { get; }
        private IDevicesDatabaseService DevicesDatabaseService { get; }

        private IProfileAndStateParserService ProfileAndStateParserService { get; }
        private IPropertyService PropertyService { get; }
        private IDeviceGroupService DeviceGroupService { get; }
        private IDeviceTypesInMemoryService DeviceTypesInMemoryService { get; }

        /// <summary>
        /// Only active devices are found here. A device with no type assigned returns false with
        /// deviceTypeId 0, the same result as a missing device.
        /// </summary>
        public bool TryGetDeviceType(int deviceId, out int deviceTypeId)
        {
            var context = Factory.CreateNewApplicationDbContext();

            var device = DevicesDatabaseService.FindActiveDeviceById(context, deviceId);
            if (device != null && device.DeviceTypeId != null)
            {
                deviceTypeId = device.DeviceTypeId.Value;
                return true;
            }
            deviceTypeId = 0;
            return false;
        }

        /// <summary>
        /// Two steps must both succeed: the profile must define the property, and its PropertyType
        /// must map to a CLR type. t is null when the first step fails.
        /// </summary>
        public bool TryGetPropertyType(int deviceTypeId, string property, out Type t)
        {
            var context = Factory.CreateNewApplicationDbContext();
            var deviceType = DeviceTypesInMemoryService.FindById(deviceTypeId)!;
            var profile = ProfileAndStateParserService.GetProfile(deviceType);
            t = null;

            return PropertyService.TryGetPropertyType(profile, property, out var propertyType) && TypeConverter.TryGetSystemType(propertyType, out t);
        }

        /// <summary>
        /// The requested T decides which typed value TypeConverter tries to produce from the
        /// string.
        /// </summary>
        public bool TryConvertStringValue<T>(string stringValue, out T value)
        {
            return TypeConverter.TryGetSystemTypedValue(stringValue, out value);
        }

        /// <summary>
        /// This tests only the "synthetic#" prefix; whether such a property is actually defined is
        /// checked by IsValidConnectProperty.
        /// </summary>
        public bool IsConnectProperty(string property)
        {
            return property.StartsWith("synthetic#");
        }

        /// <summary>
        /// A linear search of the synthetic profile properties for an Id equal to the given name.
        /// </summary>
        public bool IsValidConnectProperty(string property)
        {
            return DeviceTypesInMemoryService.GetSyntheticProfileProperties().FirstOrDefault(prop => prop.Id.Equals(property)) != null;
        }

        /// <summary>
        /// Uses the same lookup as IsValidConnectProperty, then maps the property's declared type
        /// to a CLR type; t stays null when no property matches.
        /// </summary>
        public bool TryGetConnectPropertyType(string property, out Type t)
        {
            t = null;
            var target = DeviceTypesInMemoryService.GetSyntheticProfileProperties().FirstOrDefault(p => p.Id.Equals(property));
            if (target == null)
            {
                return false;
            }

            return TypeConverter.TryGetSystemType(target.Type.Type, out t);
        }

        /// <summary>
        /// The name is checked as a state property id of the profile, through
        /// TryGetPropertyTypeByStatePropertyId rather than the plain property lookup.
        /// </summary>
        public bool IsValidDeviceTypeProperty(int deviceTypeId, string property)
        {
            var context = Factory.CreateNewApplicationDbContext();
            var deviceType = DeviceTypesInMemoryService.FindById(deviceTypeId)!;
            var profile = ProfileAndStateParserService.GetProfile(deviceType);
            return PropertyService.TryGetPropertyTypeByStatePropertyId(profile, property, out _);
        }

        /// <summary>
        /// Looks the device up with FindById, unlike the other device checks, which use
        /// FindActiveDeviceById. It gets the profile from the device's type id and requires the
        /// property's type to equal the given one.
        /// </summary>
        public bool IsValidDevicePropertyType(ApplicationDbContext context, int deviceId, string property, PropertyType propertyType)
        {
            var device = DevicesDatabaseService.FindById(context, deviceId);
            if (device == null)
            {
                return false;
            }
            var profile = ProfileAndStateParserService.GetProfile(device.DeviceTypeId);

            return PropertyService.TryGetPropertyType(profile, property, out var expectedPropertyType) && expectedPropertyType == propertyType;
        }

        /// <summary>
        /// The same type comparison as above, but keyed directly by a device type id, so no device
        /// lookup takes place.
        /// </summary>
        public bool IsValidDeviceTypePropertyType(ApplicationDbContext context, int deviceTypeId, string property, PropertyType expectedPropertyType)
        {
            var deviceType = DeviceTypesInMemoryService.FindById(deviceTypeId)!;
            var profile = ProfileAndStateParserService.GetProfile(deviceType);
            return PropertyService.TryGetPropertyType(profile, property, out var propertyType) && propertyType == expectedPropertyType;
        }

        /// <summary>
        /// The convenience overloads here and for device types create a fresh context and defer to
        /// the overload that takes one.
        /// </summary>
        public bool IsValidDevice(int id)
        {
            var context = Factory.CreateNewApplicationDbContext();
            return IsValidDevice(context, id);
        }

        /// <summary>
        /// A device counts as valid only if FindActiveDeviceById returns it.
        /// </summary>
        public bool IsValidDevice(ApplicationDbContext context, int id)
        {
            return DevicesDatabaseService.FindActiveDeviceById(context, id) != null;
        }

        public bool IsValidDeviceType(int id)
        {
            var context = Factory.CreateNewApplicationDbContext();
            return IsValidDeviceType(context, id);
        }

        /// <summary>
        /// Existence is checked against the in-memory device type store.
        /// </summary>
        public bool IsValidDeviceType(ApplicationDbContext context, int id)
        {
            return DeviceTypesInMemoryService.FindById(id)! != null;
        }

        /// <summary>
        /// Group existence is looked up through DeviceGroupService with the caller's context.
        /// </summary>
        public bool IsValidDeviceGroup(ApplicationDbContext context, int id)
        {
            return DeviceGroupService.FindById(context, id) != null;
        }

        public bool IsValidActionCall(int deviceTypeId, string action, IReadOnlyDictionary<string, string> inputs, IReadOnlyDictionary<PermissionTypes, FunctionPermissions> userPermissions)
        {
            var context = Factory.CreateNewApplicationDbContext();

            return IsValidActionCallForDeviceTypeId(context, deviceTypeId, action, inputs, userPermissions);
        }

        /// <summary>
        /// Whether the call is valid is decided by the profile parser from the device type, the
        /// action name, the input values and the user's permissions.
        /// </summary>
        public bool IsValidActionCallForDeviceTypeId(ApplicationDbContext context, int deviceTypeId, string action, IReadOnlyDictionary<string, string> inputs, IReadOnlyDictionary<PermissionTypes, FunctionPermissions> userPermissions)
        {
            var deviceType = DeviceTypesInMemoryService.FindById(deviceTypeId)!;
            return ProfileAndStateParserService.IsValidActionCall(deviceType, action, inputs, userPermissions);
        }

        /// <summary>
        /// The device, active only, is resolved to its type first; a missing device is reported as
        /// invalid instead of being passed on.
        /// </summary>
        public bool IsValidActionCallForDeviceId(ApplicationDbContext context, int deviceId, string action, IReadOnlyDictionary<string, string> inputs, IReadOnlyDictionary<PermissionTypes, FunctionPermissions> userPermissions)
        {
            var device = DevicesDatabaseService.FindActiveDeviceById(context, deviceId);
            if (device == null)
            {
                return false;
            }
            var deviceType = DeviceTypesInMemoryService.FindById(device!.DeviceTypeId)!;
            return ProfileAndStateParserService.IsValidActionCall(deviceType, action, inputs, userPermissions);
        }

        /// <summary>
        /// An event is valid when its name parses as an EnrollmentRuleTriggerType member.
        /// Enum.TryParse without ignoreCase matches case-sensitively and also accepts numeric
        /// strings.
        /// </summary>
        public bool IsValidEvent(int typeId, string @event)
        {
            return Enum.TryParse(@event, out WebEntities.RuleEntities.EnrollmentRuleTriggerType _);
        }
    }
}
