/*
 * Health snapshot of one cluster component, arranged as a tree: each row may point at a parent row
 * and holds its child rows plus the certificates recorded for it.
 */
using Dratavo.Connect.Common;
using System;
using System.Collections.Generic;

namespace Dratavo.Connect.ManagementServer.DataStructures
{
    public class ClusterComponentHealthState
    {
        public int Id { get; set; }

        /// <summary>
        /// Null marks a root component; otherwise it names the row that ParentComponentState
        /// navigates to and whose SubComponentStates include this one.
        /// </summary>
        public int? ParentComponentStateId { get; set; }

        public ComponentType ComponentType { get; set; }

        public string ComponentId { get; set; }

        public string Name { get; set; }

        public bool Status { get; set; }

        public string Address { get; set; }

        public string ErrorMessage { get; set; }

        public DateTimeOffset Timestamp { get; set; }

        public double MemoryUsageInMb { get; set; }

        public bool Disabled { get; set; }

        public virtual ClusterComponentHealthState ParentComponentState { get; set; }

        public virtual ICollection<ClusterComponentHealthState> SubComponentStates { get; set; }

        public virtual List<ClusterComponentCertificateData> CertificateList { get; set; }
    }
}
