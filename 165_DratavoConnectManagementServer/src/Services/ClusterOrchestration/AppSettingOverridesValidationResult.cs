/*
 * Carries the three flags reported after validating app-setting overrides: whether validation
 * succeeded, and whether an update or a reboot can be skipped.
 */
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.Connect.ManagementServer.Services.ClusterOrchestration;

[ExcludeFromCodeCoverage]
public class AppSettingOverridesValidationResult
{
    public bool Success { get; set; }
    public bool UpdateNotRequired { get; set; }
    public bool RebootNotRequired { get; set; }

    public override string ToString()
    {
        // Writes all three flags on one bracketed line for logs, e.g. "[Success=True
        // UpdateNotRequired=False RebootNotRequired=False]".
        return $"[Success={Success} UpdateNotRequired={UpdateNotRequired} RebootNotRequired={RebootNotRequired}]";
    }
}
