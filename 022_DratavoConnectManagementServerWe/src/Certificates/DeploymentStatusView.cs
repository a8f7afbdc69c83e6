namespace Dratavo.Connect.ManagementServer.WebEntities.Certificates
{
    /// <summary>
    /// Enum representing the possible deployment statuses a certificate can have
    /// </summary>
    public enum DeploymentStatusView
    {
        /// <summary>
        /// Means the certificate was not yet deployed
        /// </summary>
        NotDeployed = 0,
        /// <summary>
        /// Means the deployment was completed successfully
        /// </summary>
        Deployed = 1,
        /// <summary>
        /// Means the deployment failed for at least one protocol
        /// </summary>
        DeploymentFailed = 2,
        /// <summary>
        /// Means the deployment is in progress
        /// </summary>
        DeploymentStarted = 3
    }
}
