/*
 * Service error with a numeric code and text; the number is what travels over the wire.
 */
using System.Runtime.Serialization;
using Dratavo.TelnoNex.DraveNia;

namespace Dratavo.TelnoNex.DraveNia.DeviceLicenseService
{
    [DataContract]
    public class ServiceError
    {
        /// <summary>
        /// The raw number is the serialized member, so values outside the ErrorCode enum survive a
        /// round trip.
        /// </summary>
        [DataMember]
        private int _errorNumber;

        public ErrorCode ErrorCode
        {
            get
            {
                // Maps unknown numbers to ErrorCode.Undefined, so a code the receiver does not
                // know never casts to an unnamed value.
                if (System.Enum.IsDefined(typeof(ErrorCode), _errorNumber))
                {
                    return (ErrorCode)_errorNumber;
                }
                return ErrorCode.Undefined;
            }
            set
            {
                _errorNumber = (int)value;
            }
        }

        [DataMember]
        public string ErrorText { get; set; }

        public static ServiceError Create(ErrorCode errorCode, string errorText)
        {
            return new ServiceError() { ErrorCode = errorCode, ErrorText = errorText };
        }
    }
}
