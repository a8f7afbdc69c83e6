/*
 * Deployment state; the default 0 is NotDeployed, and DeploymentStarted has the highest value, 3.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities
{
    public enum DeploymentStatus
    {
        NotDeployed = 0,
        Deployed = 1,
        DeploymentFailed = 2,
        DeploymentStarted = 3
    }
}
