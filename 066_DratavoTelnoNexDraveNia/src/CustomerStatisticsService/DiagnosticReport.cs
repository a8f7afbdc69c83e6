/*
 * Carries a whole diagnostic report file as a single byte array.
 */
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.CustomerStatisticsService
{
    [DataContract]
    public class DiagnosticReport
    {
        [DataMember]
        public byte[] DiagnosticReportFile { get; set; }
    }
}
