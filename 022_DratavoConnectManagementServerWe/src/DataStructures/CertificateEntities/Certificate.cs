/*
 * Certificate adds to the shared certificate fields its links to assigned devices, its certificate
 * template and a scheduled deletion item.
 */
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities
{
    public class Certificate : CertificateBaseEntity
    {
        public virtual ICollection<DeviceToCertificate> DeviceToCertificates { get; set; }

        public virtual CertificateTemplate CertificateTemplate { get; set; }

        public virtual ScheduledDeleteItem ScheduledDeleteItem { get; set; }
    }
}
