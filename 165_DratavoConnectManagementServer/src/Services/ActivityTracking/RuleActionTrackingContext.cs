using Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;
using Dratavo.Connect.ManagementServer.Services.Actions;

namespace Dratavo.Connect.ManagementServer.Services.ActivityTracking;

/// <summary>
/// Tracks the state of a rule action.
/// This may represent a transaction.
/// </summary>
public record struct RuleActionTrackingContext(ActionResultCallback Callback, IActivityAction ActionTracker);
