using Dratavo.IoT.ManagementServer.Services.ActivityTracking;

namespace Dratavo.IoT.ManagementServer.Services.ActionWorkflow;

/// <summary>
/// Context of rule run.
/// </summary>
internal record struct RuleRunCtx(
    int RuleId,
    uint? ChainId,
    int? UserId,
    IActivityContext? ActivityContext);
