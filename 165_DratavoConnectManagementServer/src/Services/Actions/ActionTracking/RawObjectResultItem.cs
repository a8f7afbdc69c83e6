namespace Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;

/// <summary>
/// Additional helper that could be used for a raw/unmanaged object data saving (between action completion and a callback)
/// </summary>
public class RawObjectResultItem : IActionContextBagItem
{
    /// <summary>
    /// Set only through the constructor.
    /// </summary>
    public object RawObject { get; private set; }

    public RawObjectResultItem(object rawObject)
    {
        RawObject = rawObject;
    }
}
