/*
 * Request carrying only a request ID string for a service-state check.
 */
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.Common
{
    [DataContract]
    public class CheckServiceStateRequest
    {
        [DataMember]
        public string RequestId { get; set; }
    }
}
