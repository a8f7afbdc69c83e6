using System.Runtime.Serialization;
using Dratavo.RemoteControl.Server.Core;

namespace Dratavo.RemoteControl.Server.MobiControlPermissionsClient.Contracts
{
    /// <summary>
    /// Encapsulates information sent assosiated with remote control permissions response. 
    /// </summary>
    [DataContract]
    public class RemoteControlPermissionsResponse
    {
        /// <summary>
        /// Retrieves associated permissions.
        /// </summary>
        [DataMember]
        public RemoteControlPermissions RemoteControlPermissions { get; set; }
    }
}
