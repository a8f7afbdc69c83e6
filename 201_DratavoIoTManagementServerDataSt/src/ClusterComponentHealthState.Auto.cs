/*
 * Holds the health snapshot of one cluster component and forms a tree: each state can name a
 * parent state and carry child states and the certificates found on it. Status, ErrorMessage,
 * Timestamp and MemoryUsageInMb describe the component at the time of the snapshot.
 */
using Dratavo.IoT.Common;
using System.Collections.Generic;
using System;

namespace Dratavo.IoT.ManagementServer.DataStructures
{

    public class ClusterComponentHealthState
    {

        public int Id
        {
            get; set;
        }

        /// <summary>
        /// Nullable, so a state with no parent can exist; this is the numeric side of the
        /// ParentComponentState link.
        /// </summary>
        public int? ParentComponentStateId
        {
            get; set;
        }

        public ComponentType ComponentType
        {
            get; set;
        }

        public string ComponentId
        {
            get; set;
        }

        public string Name
        {
            get; set;
        }

        public bool Status
        {
            get; set;
        }

        public string Address
        {
            get; set;
        }

        public string ErrorMessage
        {
            get; set;
        }

        public DateTimeOffset Timestamp
        {
            get; set;
        }

        public double MemoryUsageInMb
        {
            get; set;
        }

        public bool Disabled
        {
            get; set;
        }

        public virtual ClusterComponentHealthState ParentComponentState
        {
            get; set;
        }

        public virtual ICollection<ClusterComponentHealthState> SubComponentStates
        {
            get; set;
        }

        /// <summary>
        /// CertificateList is typed as List while SubComponentStates is an ICollection; neither has
        /// an initializer, so both stay null until assigned.
        /// </summary>
        public virtual List<ClusterComponentCertificateData> CertificateList
        {
            get; set;
        }

    }

}
