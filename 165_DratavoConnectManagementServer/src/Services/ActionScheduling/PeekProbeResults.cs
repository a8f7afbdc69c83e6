/*
 * Three peek outcomes; NothingToProcess is zero, the default value.
 */
namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling
{
    public enum PeekProbeResults
    {
        NothingToProcess,
        ContainerProvided,
        NotEnoughResources
    }
}
