/*
 * Database entity that links one certificate, through CertificateId and its Certificate navigation
 * property, to a single scheduled deletion time.
 */
using System;

using Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities;

namespace Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities
{
    /// <summary>
    /// Certificate queued for deletion at DeletionDate.
    /// </summary>
    public class ScheduledDeleteItem : IDatabaseEntity
    {
        public int Id { get; set; }

        /// <summary>
        /// DateTimeOffset carries its UTC offset, so the time stays unambiguous across time zones.
        /// </summary>
        public DateTimeOffset DeletionDate { get; set; }

        public int CertificateId { get; set; }
        public virtual Certificate Certificate { get; set; }
    }
}
