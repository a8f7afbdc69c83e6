/*
 * Describes one management server taking part in a cluster: its id, cluster mode, network
 * endpoint, last activity, weight, disabled flag with reasons, product version and an optional
 * maintenance finish time. ToString renders all of these as one bracketed line.
 */
using Dratavo.IoT.Common.Clusterization;
using System;

namespace Dratavo.IoT.ManagementServer.DataStructures
{

    public class ClusterManagementServer
    {

        public string ComponentId
        {
            get; set;
        }

        public ComponentClusterMode ComponentMode
        {
            get; set;
        }

        public string NetworkHost
        {
            get; set;
        }

        public int NetworkPort
        {
            get; set;
        }

        /// <summary>
        /// LastActivityTime is a DateTime without an offset, unlike the DateTimeOffset used for
        /// MaintenanceFinishTime.
        /// </summary>
        public DateTime LastActivityTime
        {
            get; set;
        }

        public int Weight
        {
            get; set;
        }

        public bool Disabled
        {
            get; set;
        }

        public ComponentClustersDisabledReason DisabledReasons
        {
            get; set;
        }

        public string ProductVersion
        {
            get; set;
        }

        /// <summary>
        /// Builds the text from two interpolated strings joined by +; a null MaintenanceFinishTime
        /// or ProductVersion prints as nothing after its equals sign, giving for example
        /// MaintenanceFinishTime=].
        /// </summary>
        public override string ToString()
        {
            return $"[ComponentId={ComponentId} ComponentMode={ComponentMode} Host={NetworkHost}:{NetworkPort} LastActivity={LastActivityTime} " +
                $"Weight={Weight} Disabled={Disabled} DisabledReason={DisabledReasons} ProductVersion={ProductVersion} MaintenanceFinishTime={MaintenanceFinishTime}]";
        }


        public DateTimeOffset? MaintenanceFinishTime
        {
            get; set;
        }

    }

}
