/*
 * Pairs an ErrorType value with a message string that describes the failure.
 */
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.AndroidWork
{
    [DataContract]
    public class IntegrationError
    {
        [DataMember]
        public ErrorType ErrorType { get; set; }

        [DataMember]
        public string Message { get; set; }
    }
}
