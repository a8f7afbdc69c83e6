/*
 * Certificate deployment states; DeploymentStarted comes last at 3, after the failure state.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.CertificateEntities
{
    public enum DeploymentStatus
    {
        NotDeployed,
        Deployed,
        DeploymentFailed,
        DeploymentStarted
    }
}
