namespace Dratavo.IoT.ManagementServer.Services.Actions.ActionTracking
{
    /// <summary>
    /// Base type, for keyed supplemental information related to an action.
    /// </summary>
    public abstract class ActionResultItem
    {
    }
}
