/*
 * Three-way outcome: success, failure or cancellation.
 */
namespace Dratavo.NetStandard.Abstractions
{
    public enum Result
    {
        Succeeded,
        Failed,
        Cancelled
    }
}
