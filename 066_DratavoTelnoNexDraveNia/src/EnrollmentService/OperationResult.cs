/*
 * Result of an enrollment operation, given as a numeric error code and message.
 */
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.EnrollmentService
{
    [DataContract]
    public class OperationResult
    {
        [DataMember]
        public int ErrorCode { get; set; }

        [DataMember]
        public string ErrorMessage { get; set; }
    }
}
