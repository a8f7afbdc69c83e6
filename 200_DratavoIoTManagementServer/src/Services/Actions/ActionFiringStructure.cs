/*
 * Collects which devices an action targets, either directly with Add or through a string key. The
 * key is registered by AddActionAndKey and later resolved by AddDeviceToActionByKey. Devices are
 * appended without removing duplicates.
 */
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;
using Action = Dratavo.IoT.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.IoT.ManagementServer.Services.Actions;

// This structure mark an action that should be fired,
//  and a list of devices that this action should be performed upon
public class ActionFiringStructure
{
    public Dictionary<Action, List<IDevice>> ActionsForDevices = [];
    public int DeviceTypeId;

    private Dictionary<string, Action> KeyToAction = [];

    public void Add(Action action, IList<IDevice> devices)
    {
        if (!ActionsForDevices.ContainsKey(action))
        {
            // Creates the list on the first use of an action, so later calls append to the same
            // list.
            ActionsForDevices[action] = [];
        }
        ActionsForDevices[action].AddRange(devices);
    }

    public void AddActionAndKey(Action action, string key)
    {
        if (!ActionsForDevices.ContainsKey(action))
        {
            ActionsForDevices[action] = [];
        }
        // Registering an existing key again points it at the new action, but the devices already
        // added stay under the old action.
        KeyToAction[key] = action;
    }

    public void AddDeviceToActionByKey(string key, IDevice device)
    {
        // An unknown key is silently ignored, so AddActionAndKey must be called for a key before
        // any device is added through it.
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
