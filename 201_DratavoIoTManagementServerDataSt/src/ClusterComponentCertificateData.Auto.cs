/*
 * Records one certificate seen on a cluster component: its thumbprint, name, expiry, type,
 * protocol, port and the pair of component types the connection runs from and to. Each record
 * points to its owning health state through ComponentStateId and the ComponentState navigation
 * property.
 */
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Certificate;
using System;

namespace Dratavo.IoT.ManagementServer.DataStructures
{

    public class ClusterComponentCertificateData
    {

        public int Id
        {
            get; set;
        }

        public int ComponentStateId
        {
            get; set;
        }

        public string Thumbprint
        {
            get; set;
        }

        public string CertificateName
        {
            get; set;
        }

        /// <summary>
        /// ExpiryDate is a DateTimeOffset, so comparisons with another time use the instant itself
        /// and account for each stored offset.
        /// </summary>
        public DateTimeOffset ExpiryDate
        {
            get; set;
        }

        public CertificateType CertificateType
        {
            get; set;
        }

        public Protocol Protocol
        {
            get; set;
        }

        public ComponentType ComponentConnectedFrom
        {
            get; set;
        }

        public ComponentType ComponentConnectedTo
        {
            get; set;
        }

        public int Port
        {
            get; set;
        }

        public virtual ClusterComponentHealthState ComponentState
        {
            get; set;
        }

    }

}
