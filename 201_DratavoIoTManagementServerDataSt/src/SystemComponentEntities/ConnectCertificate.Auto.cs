/*
 * Stores one certificate record: its raw Content bytes, file name, password, thumbprint, expiry,
 * label, protocol, owning and connected components, and flags for active, deployed,
 * ready-to-switch, trust-store origin and failed action. CertificateType, Protocol, Component and
 * ComponentConnectedTo are plain strings here, unlike the enums in
 * ClusterComponentCertificateData.
 */
using System;

namespace Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities
{
    public class ConnectCertificate : IDatabaseEntity
    {

        public int Id
        {
            get; set;
        }

        public string CertificateType
        {
            get; set;
        }

        public string FileName
        {
            get; set;
        }

        public string Password
        {
            get; set;
        }

        public DateTimeOffset UploadedTimeStamp
        {
            get; set;
        }

        public string Thumbprint
        {
            get; set;
        }

        public bool IsActive
        {
            get; set;
        }

        /// <summary>
        /// Nullable, so a record can exist without a known expiry.
        /// </summary>
        public DateTimeOffset? ExpiryDate
        {
            get; set;
        }

        public string Label
        {
            get; set;
        }

        public string Protocol
        {
            get; set;
        }

        public string Component
        {
            get; set;
        }

        public bool IsDeployed
        {
            get; set;
        }

        public string RootCertificateThumbprint
        {
            get; set;
        }

        public bool ReadyToSwitch
        {
            get; set;
        }

        public string ComponentConnectedTo
        {
            get; set;
        }

        public bool CertificateActionFailed
        {
            get; set;
        }

        public byte[] Content
        {
            get; set;
        }

        public string ComponentId
        {
            get; set;
        }

        public string LinkedRootCertificateThumbprint
        {
            get; set;
        }

        public bool IsFromTrustStore
        {
            get; set;
        }

        /// <summary>
        /// MemberwiseClone is shallow: the copy shares the same Content byte array, so changing
        /// bytes through one object changes them in the other.
        /// </summary>
        public ConnectCertificate Clone()
        {
            return this.MemberwiseClone() as ConnectCertificate;
        }

    }

}
