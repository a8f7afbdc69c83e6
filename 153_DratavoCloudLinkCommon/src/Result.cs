/*
 * Outcome states for ExecutionResult; Unknown is the default and what Create() uses.
 */
namespace Dratavo.CloudLink.Common
{
    public enum Result
    {
        Unknown,
        Succeeded,
        Failed,
        Cancelled,
        Aborted
    }
}
