/*
 * Carries one action outcome: success and final flags, a description, an associated id and a
 * result bag. The bag is never null, because a missing bag is replaced with an empty one.
 */
namespace Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;

public class ActionResultContext
{
    public bool Success { get; private set; }
    public bool Final { get; private set; }
    public string Description { get; private set; }
    public int AssociatedId { get; }
    public ActionContextBag Results { get; }

    public ActionResultContext(bool success, bool final, int associatedId, string description, ActionContextBag results = null)
    {
        Success = success;
        Final = final;
        AssociatedId = associatedId;
        Description = description;
        Results = results ?? new ActionContextBag();
    }

    public void ConvertToFailure(string description = null)
    {
        // Passing no description clears any earlier one to null.
        Description = description;
        Success = false;
        Final = true;
    }
}
