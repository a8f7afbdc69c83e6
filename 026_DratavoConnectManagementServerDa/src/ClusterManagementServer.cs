/*
 * Record of one management server in the cluster: its mode, network endpoint, last activity,
 * weight, disabled state with reasons, product version and maintenance end time.
 */
using Dratavo.Connect.Common.Clusterization;
using System;

namespace Dratavo.Connect.ManagementServer.DataStructures
{
    public class ClusterManagementServer
    {
        public string ComponentId { get; set; }
        public ComponentClusterMode ComponentMode { get; set; }
        public string NetworkHost { get; set; }
        public int NetworkPort { get; set; }
        public DateTime LastActivityTime { get; set; }
        public int Weight { get; set; }
        public bool Disabled { get; set; }
        public ComponentClustersDisabledReason DisabledReasons { get; set; }
        public string ProductVersion { get; set; }
        /// <summary>
        /// A null value leaves the MaintenanceFinishTime= slot empty in the ToString output.
        /// </summary>
        public DateTimeOffset? MaintenanceFinishTime { get; set; }

        /// <summary>
        /// Writes all ten fields on one bracketed line, joining host and port as host:port, for
        /// example Host=srv:8080.
        /// </summary>
        public override string ToString()
        {
            return $"[ComponentId={ComponentId} ComponentMode={ComponentMode} Host={NetworkHost}:{NetworkPort} LastActivity={LastActivityTime} " +
                   $"Weight={Weight} Disabled={Disabled} DisabledReason={DisabledReasons} ProductVersion={ProductVersion} MaintenanceFinishTime={MaintenanceFinishTime}]";
        }
    }
}
