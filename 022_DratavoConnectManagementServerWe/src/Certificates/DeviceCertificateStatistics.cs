namespace Dratavo.Connect.ManagementServer.WebEntities.Certificates
{
    /// <summary>
    /// Report of all certificates of a device
    /// </summary>
    public class DeviceCertificateStatistics
    {
        /// <summary>
        /// The number of total certificates
        /// </summary>
        public int TotalCount { get; set; }

        /// <summary>
        /// The number of failed certificates 
        /// </summary>
        public int FailedCount { get; set;  }

        /// <summary>
        /// The number of active certificates
        /// </summary>
        public int ActiveCount { get; set; }

        /// <summary>
        /// The number of deployed but inactive certificates
        /// </summary>
        public int DeployedInactiveCount { get; set; }

        /// <summary>
        /// The number of expired certificates
        /// </summary>
        public int ExpiredCount { get; set; }

        /// <summary>
        /// The number of generated but not deployed certificates 
        /// </summary>
        public int GeneratedNotDeployed { get; set; }
    }
}
