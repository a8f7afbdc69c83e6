/*
 * Links one device to one certificate and records when the link was made, along with the
 * deployment status. DeploymentDateTime is nullable, while AssociationDateTime always holds a
 * value.
 */
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities
{
    public class DeviceToCertificate : IDatabaseEntity
    {
        public int Id { get; set; }

        public int DeviceId { get; set; }

        public int CertificateId { get; set; }

        public DateTimeOffset? DeploymentDateTime { get; set; }

        public DeploymentStatus DeploymentStatus { get; set; }

        public DateTimeOffset AssociationDateTime { get; set; }

        public virtual Certificate Certificate { get; set; }

        public virtual Device Device { get; set; }
    }
}
