namespace Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;

/// <summary>
/// An item kept in an ActionContextBag, keyed by its type.
/// </summary>
public interface IActionContextBagItem
{
}
