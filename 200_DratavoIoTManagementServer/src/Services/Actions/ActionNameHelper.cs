/*
 * Resolves the name an action should have for a device. It first asks the profile parser for a
 * name defined by the device's type, using the action id without its data-collection suffix. When
 * the device has no type, the type is not found or the parser has no name for the id, it falls
 * back to the action's own name.
 */
using Dratavo.IoT.ManagementServer.Services.DeviceTypes;
using Dratavo.IoT.ManagementServer.Services.Profiles;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;
using Action = Dratavo.IoT.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.IoT.ManagementServer.Services.Actions;

public static class ActionNameHelper
{
    public static string GetDeviceActionName(IDeviceTypesInMemoryService deviceTypesInMemoryService, IProfileAndStateParserService profileAndStateParserService, IDevice? device, Action action)
    {
        return GetDeviceActionName(deviceTypesInMemoryService, profileAndStateParserService, device, action.Id!, action.Name);
    }

    public static string GetDeviceActionName(IDeviceTypesInMemoryService deviceTypesInMemoryService, IProfileAndStateParserService profileAndStateParserService, IDevice? device, string actionId, string? actionName)
    {
        if (device is not null && device.DeviceTypeId.HasValue)
        {
            var deviceType = deviceTypesInMemoryService.FindById(device.DeviceTypeId, default)!;
            // The data-collection flag is discarded here, so "x&datacollection()" and "x" look up
            // the same name.
            if (deviceType is not null && profileAndStateParserService.TryGetActionName(deviceType, ExtractActonId(actionId, out _), out var deviceActionName))
            {
                return deviceActionName;
            }
        }

        // This fallback is also used when device is null.
        return actionName!;
    }

    // returns the action ID w/o the &datacollection() suffix
    // if isDataCollection is true then the substring &datacollection() is present in actionId
    public static String ExtractActonId(string actionId, out bool isDataCollection)
    {
        isDataCollection = false;
        // A null actionId makes the check false and is returned unchanged. For example,
        // "reboot&datacollection()" returns "reboot" and sets the flag to true, while "reboot" is
        // returned as is with the flag false.
        if (actionId?.EndsWith("&datacollection()") == true)
        {
            isDataCollection = true;
            return actionId.Substring(0, actionId.Length - "&datacollection()".Length);
        }

        return actionId;
    }
}
