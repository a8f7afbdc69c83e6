/*
 * Certificate deployment states: 0 through 3 in order, with LatestDeployed fixed at 100.
 */
namespace Dratavo.IoT.ManagementServer.WebEntities.Certificates
{
    public enum DeploymentStatusView
    {
        NotDeployed,

        Deployed,

        DeploymentFailed,

        DeploymentStarted,

        LatestDeployed = 100
    }
}
