namespace Dratavo.Connect.AdminUtility.Features.Watchdog;

/// <summary>
/// What a watchdog row shows for a service, derived from its status text.
/// </summary>
public enum WatchdogItemState
{
    NotApplicable,
    Running,
    Stopped,
    Changing,
}
