using Dratavo.IoT.Common.Definitions;
using Dratavo.IoT.Common.Definitions.DataTypes;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;
namespace Dratavo.IoT.ManagementServer.Services.Rules;

/// <summary>
/// Interface for Rule Validation Proxy service that provides methods related to input validation.
/// </summary>
public interface IRuleValidationProxyService
{
    /// <summary>
    /// Gets Device entity based on given Id.
    /// </summary>
    /// <param name="dbContext">ApplicationDbContext entity.</param>
    /// <param name="id">Device Id.</param>
    /// <returns>Returns if the device is valid.</returns>
    bool IsValidDevice(ApplicationDbContext dbContext, int id);

    /// <summary>
    /// Gets Device Type entity based on given Id.
    /// </summary>
    /// <param name="context">ApplicationDbContext entity.</param>
    /// <param name="id">Device Type Id.</param>
    /// <returns>Returns if the device type is valid.</returns>
    bool IsValidDeviceType(ApplicationDbContext context, int id);

    /// <summary>
    /// Gets Device Group entity based on given Id.
    /// </summary>
    /// <param name="context">ApplicationDbContext entity.</param>
    /// <param name="id">Device Group Id.</param>
    /// <returns>Returns if the device group is valid.</returns>
    bool IsValidDeviceGroup(ApplicationDbContext context, int id);

    /// <summary>
    /// Check if is valid action call and if the call is allowed to execute for the device type.
    /// </summary>
    /// <param name="context">Database object.</param>
    /// <param name="deviceTypeId">Device type Id.</param>
    /// <param name="action">Action Id.</param>
    /// <param name="inputs">An optional read only collection of distinct inputs, with input names as keys and input values as values.</param>
    /// <param name="userPermissions">User permissions.</param>
    /// <returns>Returns whether the specified action for device type id is valid.</returns>
    bool IsValidActionCallForDeviceTypeId(ApplicationDbContext context, int deviceTypeId, string action, IReadOnlyDictionary<string, string> inputs, IReadOnlyDictionary<PermissionTypes, FunctionPermissions> userPermissions);

    /// <summary>
    /// Check if is valid action call and if the call is allowed to execute for the device id.
    /// </summary>
    /// <param name="context">Database object.</param>
    /// <param name="deviceId">Device Id.</param>
    /// <param name="action">Action Id.</param>
    /// <param name="inputs">An optional read only collection of distinct inputs, with input names as keys and input values as values.</param>
    /// <param name="userPermissions">User permissions.</param>
    /// <returns>Returns whether the specified action for device id is valid.</returns>
    bool IsValidActionCallForDeviceId(ApplicationDbContext context, int deviceId, string action, IReadOnlyDictionary<string, string> inputs, IReadOnlyDictionary<PermissionTypes, FunctionPermissions> userPermissions);

    /// <summary>
    /// Checks if property type for device id is valid.
    /// </summary>
    /// <param name="context">Database context object.</param>
    /// <param name="id">Device Id.</param>
    /// <param name="property">Property name.</param>
    /// <param name="propertyType">The type of property (Number, String etc).</param>
    /// <returns>Returns if property type for the device id is valid.</returns>
    bool IsValidDevicePropertyType(ApplicationDbContext context, int id, string property, PropertyType propertyType);

    /// <summary>
    /// Checks if property type for device id is valid.
    /// </summary>
    /// <param name="context">Database context object.</param>
    /// <param name="deviceTypeId">Device Type Id.</param>
    /// <param name="property">Property name.</param>
    /// <param name="propertyType">The type of property (Number, String etc).</param>
    /// <returns>Returns whether the specified property type for device type id is valid.</returns>
    bool IsValidDeviceTypePropertyType(ApplicationDbContext context, int deviceTypeId, string property, PropertyType propertyType);

    /// <summary>
    /// Checks if the property is a valid "Connect/Disconnect" property.
    /// </summary>
    /// <param name="property">Property name.</param>
    /// <returns>Returns whether the specified property name is a Connect/Disconnect property or not.</returns>
    bool IsConnectProperty(string property);

    /// <summary>
    /// Checks if the property is a valid "Connect/Disconnect" property.
    /// </summary>
    /// <param name="property">Property name.</param>
    /// <returns>Returns whether the specified property is a valid Connect/Disconnect property or not.</returns>
    bool IsValidConnectProperty(string property);
}
