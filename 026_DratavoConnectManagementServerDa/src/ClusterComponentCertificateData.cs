/*
 * Describes one certificate seen on a cluster component: its identity, expiry, type and protocol,
 * and which component type connects to which on what port.
 */
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Certificate;
using System;

namespace Dratavo.Connect.ManagementServer.DataStructures
{
    public class ClusterComponentCertificateData
    {
        public int Id { get; set; }

        /// <summary>
        /// Foreign key to the owning health state row, which ComponentState navigates to.
        /// </summary>
        public int ComponentStateId { get; set; }

        public string Thumbprint { get; set; }

        public string CertificateName { get; set; }

        public DateTimeOffset ExpiryDate { get; set; }

        public CertificateType CertificateType { get; set; }

        public Protocol Protocol { get; set; }

        public ComponentType ComponentConnectedFrom { get; set; }

        public ComponentType ComponentConnectedTo { get; set; }

        public int Port { get; set; }

        public virtual ClusterComponentHealthState ComponentState { get; set; }
    }
}
