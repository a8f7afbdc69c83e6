/*
 * Wraps any object, possibly null, as an action result item, set once at construction.
 */
namespace Dratavo.IoT.ManagementServer.Services.Actions.ActionTracking;

public class RawObjectResultItem : ActionResultItem
{
    public object? RawObject { get; private set; }

    public RawObjectResultItem(object? rawObject)
    {
        RawObject = rawObject;
    }
}
