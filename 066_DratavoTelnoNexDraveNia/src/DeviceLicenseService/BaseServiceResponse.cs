/*
 * Wraps one service result with an optional error; the response counts as successful exactly when
 * no ServiceError is attached, whatever Result holds.
 */
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.DeviceLicenseService
{
    [DataContract]
    public abstract class BaseServiceResponse<T>
    {
        [DataMember]
        public ServiceError Error { get; set; }

        /// <summary>
        /// Not a DataMember, so it is never serialized; the receiver recomputes it from Error.
        /// </summary>
        public bool IsSuccessful
        {
            get { return Error == null; }
        }

        /// <summary>
        /// The operation result.
        /// </summary>
        [DataMember]
        public T Result { get; set; }
    }
}
