/*
 * Answers rule-validation questions about devices, device types, device groups, profile
 * properties, action calls and events, returning each answer as a boolean. Devices and groups are
 * looked up in the database through a context, which is either passed in or created from the
 * factory. Device types and synthetic connect properties come from the in-memory device-type
 * service. Property checks resolve a device type to its profile and ask the property service for
 * the property's type, which TypeConverter can then map to a .NET Type. Action calls go to the
 * profile parser together with the inputs and the caller's permissions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.IoT.Common.Definitions.DataTypes;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;
using Dratavo.IoT.ManagementServer.Services.Database;
using Dratavo.IoT.ManagementServer.Services.DeviceTypes;
using Dratavo.IoT.ManagementServer.Services.Profiles;
using Dratavo.IoT.ManagementServer.Services.Properties;
using Dratavo.IoT.ManagementServer.WebEntities.RuleEntities;
using Dratavo.IoT.ProtocolDefinitions.Models.Profile;

namespace Dratavo.IoT.ManagementServer.Services.Rules;

/// <summary>
/// Groups a time zone identifier string with a list of TimeInterval values.
/// </summary>
internal class WhenClause
{
    public string timeZoneId;
    public List<TimeConditions.TimeInterval> TimeIntervals;
}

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
    /// Only active devices count. The result is false both when no active device has this id and
    /// when the device has no type, and deviceTypeId is 0 in either case.
    /// </summary>
    public bool TryGetDeviceType(int deviceId, out int deviceTypeId)
    {
        var context = Factory.CreateNewApplicationDbContext();
        var device = DevicesDatabaseService.FindActiveDeviceById(context, deviceId);
        if (device != null)
        {
            if (device.DeviceTypeId != null)
            {
                // The cast is safe because the null check above has passed.
                deviceTypeId = (int)device.DeviceTypeId;
                return true;
            }
        }
        deviceTypeId = 0;
        return false;
    }
    /// <summary>
    /// Works in two stages: the property service gives the profile's PropertyType for the property,
    /// then TypeConverter maps it to a System.Type. Both stages must succeed for a true result.
    /// </summary>
    public bool TryGetPropertyType(int deviceTypeId, string property, out Type t)
    {
        var context = Factory.CreateNewApplicationDbContext();
        var deviceType = DeviceTypesInMemoryService.FindById(deviceTypeId);
        var profile = ProfileAndStateParserService.GetProfile(deviceType);
        // The out value must be set here, because the && below skips the TypeConverter call when
        // the property lookup fails.
        t = null!;
        return PropertyService.TryGetPropertyType(profile, property, out var ptype) && TypeConverter.TryGetSystemType(ptype, out t);
    }

    public bool TryConvertStringValue<T>(string stringValue, out T value)
    {
        return TypeConverter.TryGetSystemTypedValue(stringValue, out value);
    }

    /// <summary>
    /// This is only a prefix test, so "synthetic#anything" returns true even if no such property
    /// exists. IsValidConnectProperty checks that the property actually exists.
    /// </summary>
    public bool IsConnectProperty(string property)
    {
        return property.StartsWith("synthetic#");
    }

    public bool IsValidConnectProperty(string property)
    {
        // Connect properties are matched by exact Id equality against the synthetic profile
        // properties held in memory.
        var operands = DeviceTypesInMemoryService.GetSyntheticProfileProperties();
        return operands.FirstOrDefault(prop => prop.Id.Equals(property)) != null;
    }

    /// <summary>
    /// Determines if the profile property type for connection profile properties.
    /// </summary>
    /// <returns>true if property exists and was able to determine the property type.</returns>
    /// <remarks>Only Connect profile properties are evaluated.</remarks>
    public bool TryGetConnectPropertyType(string property, out Type t)
    {
        t = null!;
        // Takes the first synthetic property whose Id equals the name, then maps its declared type
        // to a .NET Type.
        var ppty = DeviceTypesInMemoryService.GetSyntheticProfileProperties().FirstOrDefault(p=>p.Id.Equals(property));
        return (ppty != null) && TypeConverter.TryGetSystemType(ppty.Type.Type, out t);
    }

    /// <summary>
    /// Looks the property up by its state property id, unlike TryGetPropertyType, and discards the
    /// type it finds.
    /// </summary>
    public bool IsValidDeviceTypeProperty(int deviceTypeId, string property)
    {
        var context = Factory.CreateNewApplicationDbContext();
        var deviceType = DeviceTypesInMemoryService.FindById(deviceTypeId);
        var profile = ProfileAndStateParserService.GetProfile(deviceType);
        return PropertyService.TryGetPropertyTypeByStatePropertyId(profile, property, out var ptype);
    }

    /// <summary>
    /// Unlike IsValidDevice, this uses FindById rather than FindActiveDeviceById. It is true only
    /// when the property exists on the device type's profile and its type equals propertyType.
    /// </summary>
    public bool IsValidDevicePropertyType(ApplicationDbContext context, int deviceId, string property, PropertyType propertyType)
    {
        var device = DevicesDatabaseService.FindById(context, deviceId);
        if (device == null)
        {
            return false;
        }
        // The profile is resolved directly from the device's type id.
        var profile = ProfileAndStateParserService.GetProfile(device.DeviceTypeId);
        return PropertyService.TryGetPropertyType(profile, property, out var prop) && prop == propertyType;
    }

    public bool IsValidDeviceTypePropertyType(ApplicationDbContext context, int deviceTypeId, string property, PropertyType propertyType)
    {
        var deviceType = DeviceTypesInMemoryService.FindById(deviceTypeId);
        var profile = ProfileAndStateParserService.GetProfile(deviceType);
        return PropertyService.TryGetPropertyType(profile, property, out var prop) && prop == propertyType;
    }

    /// <summary>
    /// Convenience overload that creates its own context and delegates.
    /// </summary>
    public bool IsValidDevice(int id)
    {
        var context = Factory.CreateNewApplicationDbContext();
        return IsValidDevice(context, id);
    }

    public bool IsValidDevice(ApplicationDbContext context, int id)
    {
        return DevicesDatabaseService.FindActiveDeviceById(context, id) != null;
    }

    public bool IsValidDeviceType(int id)
    {
        var context = Factory.CreateNewApplicationDbContext();
        return IsValidDeviceType(context, id);
    }

    public bool IsValidDeviceType(ApplicationDbContext context, int id)
    {
        // Device types are checked against the in-memory service, not the database.
        return DeviceTypesInMemoryService.FindById(id) != null;
    }

    public bool IsValidDeviceGroup(ApplicationDbContext context, int id)
    {
        return DeviceGroupService.FindById(context, id) != null;
    }

    /// <summary>
    /// Creates a fresh context and delegates to the device-type-id variant.
    /// </summary>
    public bool IsValidActionCall(int deviceTypeId, string action, IReadOnlyDictionary<string, string> inputs, IReadOnlyDictionary<PermissionTypes, FunctionPermissions> userPermissions)
    {
        var context = Factory.CreateNewApplicationDbContext();
        return IsValidActionCallForDeviceTypeId(context, deviceTypeId, action, inputs, userPermissions);
    }

    public bool IsValidActionCallForDeviceTypeId(ApplicationDbContext context, int deviceTypeId, string action, IReadOnlyDictionary<string, string> inputs, IReadOnlyDictionary<PermissionTypes, FunctionPermissions> userPermissions)
    {
        var deviceType = DeviceTypesInMemoryService.FindById(deviceTypeId);
        return ProfileAndStateParserService.IsValidActionCall(deviceType, action, inputs, userPermissions);
    }

    /// <summary>
    /// A missing or inactive device gives false before its type is resolved. Otherwise the same
    /// profile check is used as for a device type id.
    /// </summary>
    public bool IsValidActionCallForDeviceId(ApplicationDbContext context, int deviceId, string action, IReadOnlyDictionary<string, string> inputs, IReadOnlyDictionary<PermissionTypes, FunctionPermissions> userPermissions)
    {
        var device = DevicesDatabaseService.FindActiveDeviceById(context, deviceId);
        if (device == null)
        {
            return false;
        }
        var deviceType = DeviceTypesInMemoryService.FindById(device.DeviceTypeId);
        return ProfileAndStateParserService.IsValidActionCall(deviceType, action, inputs, userPermissions);
    }

    /// <summary>
    /// The result depends only on the event text. A case-sensitive enum member name passes, and so
    /// does a numeric string such as "1", because Enum.TryParse accepts numbers.
    /// </summary>
    public bool IsValidEvent(int typeId, string @event)
    {
        return Enum.TryParse(@event, out EnrollmentRuleTriggerType _);
    }
}
