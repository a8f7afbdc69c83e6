using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ManagementServer.Services.Profiles;
using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.Connect.ManagementServer.Services.Actions;

public static class ActionNameHelper
{
    /// <summary>
    /// Returns actionName from parser; if not found return Action's name.
    /// </summary>
    public static string GetDeviceActionName(IDeviceTypesInMemoryService deviceTypesInMemoryService, IProfileAndStateParserService profileAndStateParserService, IDevice? device, Action action)
    {
        return  GetDeviceActionName(deviceTypesInMemoryService, profileAndStateParserService,device,action.Id,action.Name);
    }
    
    /// <summary>
    /// Returns actionName from parser; if not found return Action's name.
    /// </summary>
    public static string GetDeviceActionName(IDeviceTypesInMemoryService deviceTypesInMemoryService, IProfileAndStateParserService profileAndStateParserService, IDevice? device, string actionId, string actionName)
    {
        // Falls back to the given name when there is no device, no device type id, no known type,
        // or no parser name.
        if (device is not null)
        {
            if (device.DeviceTypeId.HasValue)
            {
                var deviceType = deviceTypesInMemoryService.FindById(device.DeviceTypeId);
                if (deviceType is not null)
                {
                    // The data collection suffix is stripped first so a collection variant
                    // resolves to the same name as its base action.
                    if (profileAndStateParserService.TryGetActionName(deviceType,ExtractActonId(actionId, out _), out string resultActionName))
                    {
                        return resultActionName;
                    }
                }
            }
        }

        return actionName;
    }

    /// <summary>
    /// Extracts action id; sets isDataCollection to true when the data collection suffix is present.
    /// </summary>
    public static string ExtractActonId(string actionId, out bool isDataCollection)
    {
        isDataCollection = false;
        if (actionId?.EndsWith("&datacollection()")== true)
        {
            isDataCollection= true;
            return actionId.Substring(0,actionId.Length - "&datacollection()".Length);
        }

        return actionId;
    }
}
