/*
 * Describes one certificate's validity window, named by a type-name string and bounded by
 * NotBeforeDate and NotAfterDate; the class is sealed, so no subclass can add members.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.CustomerStatisticsService
{
    [ExcludeFromCodeCoverage]
    [DataContract]
    public sealed class SystemCertificateExpiryData
    {
        [DataMember]
        public string CertificateTypeName { get; set; }

        [DataMember]
        public DateTime NotAfterDate { get; set; }

        [DataMember]
        public DateTime NotBeforeDate { get; set; }
    }
}
