/*
 * Response carrying the service's version string.
 */
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.Common
{
    [DataContract]
    public class CheckServiceStateResponse
    {
        [DataMember]
        public string ServiceVersion { get; set; }
    }
}
