using System.Runtime.Serialization;
using Dratavo.TelnoNex.DraveNia.Interfaces;

namespace Dratavo.TelnoNex.DraveNia.AndroidWork
{
    /// <summary>
    /// An object that contains parameters for GetDeviceDetailsRequest methds
    /// </summary>
    [DataContract]
    public class GetDeviceDetailsRequest : EnterpriseRequest, IHaveDeviceId, IHaveUserId
    {
        /// <summary>
        /// Details for a device are looked up per user, so both UserId and DeviceId are needed.
        /// </summary>
        [DataMember]
        public string UserId { get; set; }

        [DataMember]
        public string DeviceId { get; set; }
    }
}
