/*
 * Plain enumerations for Android Work device policy: product availability, auto-update policy and
 * mode, update constraints on network, charging and idle state, and device reporting.
 */
namespace Dratavo.TelnoNex.DraveNia.AndroidWork.DevicePolicy
{
    /// <summary>
    /// No explicit values are set, so each member's number follows declaration order; inserting or
    /// reordering members shifts the numbers of later ones.
    /// </summary>
    public enum ProductAvailabilityPolicy
    {
        Always,
        Whitelist,
        All,
    }

    public enum AutoUpdatePolicy
    {
        User,

        Always,

        Never,

        WifiOnly,
    }

    public enum AutoUpdateMode
    {
        Default,

        Postpone,

        HighPriority,
    }

    public enum NetworkTypeConstraint
    {
        AnyNetwork,

        UnmeteredNetwork,
    }

    public enum ChargingStateConstraint
    {
        ChargingNotRequired,

        ChargingRequired,
    }

    public enum DeviceIdleStateConstraint
    {
        DeviceIdleNotRequired,

        DeviceIdleRequired,
    }

    public enum DeviceReportPolicy
    {
        DeviceReportDisabled,

        DeviceReportEnabled,
    }
}
