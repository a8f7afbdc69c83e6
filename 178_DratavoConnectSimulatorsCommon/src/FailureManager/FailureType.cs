/*
 * Failure outcomes; None has value 0, so it is the default.
 */
namespace Dratavo.Connect.Simulators.Common.FailureManager;

public enum FailureType
{
    None,
    FailAction,
    FailMetatransaction,
    TimeoutAction,
    TimeoutMetatransaction,
    Failed,
    Timeout
}
