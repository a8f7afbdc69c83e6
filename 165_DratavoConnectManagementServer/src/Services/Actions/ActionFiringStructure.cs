/*
 * Groups the devices that an action should be fired for under that action, with an optional string
 * key index so devices can be attached by key instead of by the action object. AddActionAndKey
 * must register a key before AddDeviceToActionByKey can use it.
 */
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.Connect.ManagementServer.Services.Actions;

public class ActionFiringStructure
{
    public Dictionary<Action, List<IDevice>> ActionsForDevices = new();
    /// <summary>
    /// A repeated key is overwritten and then points at the latest action.
    /// </summary>
    private Dictionary<string, Action> KeyToAction = new();

    public int DeviceTypeId;

    public void Add(Action action, IList<IDevice> devices)
    {
        if (!ActionsForDevices.ContainsKey(action))
        {
            ActionsForDevices[action] = new List<IDevice>();
        }

        // Devices are appended without deduplication, so adding the same device twice lists it
        // twice.
        ActionsForDevices[action].AddRange(devices);
    }

    public void AddActionAndKey(Action action, string key)
    {
        if (!ActionsForDevices.ContainsKey(action))
        {
            ActionsForDevices[action] = new List<IDevice>();
        }

        KeyToAction[key] = action;
    }

    public void AddDeviceToActionByKey(string key, IDevice device)
    {
        // A device for an unknown key is silently dropped.
        if (KeyToAction.ContainsKey(key))
        {
            var action = KeyToAction[key];

            ActionsForDevices[action].Add(device);
        }
    }

    public bool DoesKeyExist(string key)
    {
        return KeyToAction.ContainsKey(key);
    }
}
