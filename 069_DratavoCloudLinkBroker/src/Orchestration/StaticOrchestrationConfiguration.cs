/*
 * Holds the root path segment constant for the orchestration API.
 */
namespace Dratavo.CloudLink.Broker.Orchestration
{
    public static class StaticOrchestrationConfiguration
    {
        public const string ApiRoot = "orchestration";
    }
}
