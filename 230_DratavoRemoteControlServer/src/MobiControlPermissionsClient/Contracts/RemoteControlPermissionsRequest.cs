using System.Runtime.Serialization;

namespace Dratavo.RemoteControl.Server.MobiControlPermissionsClient.Contracts
{
    /// <summary>
    /// Encapsulates information assosiated with remote controll permissions request.
    /// </summary>
    [DataContract]
    public class RemoteControlPermissionsRequest
    {
        /// <summary>
        /// Device id.
        /// </summary>
        [DataMember]
        public string DeviceId { get; set; }
    }
}
