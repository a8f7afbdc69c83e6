using System;
using System.Runtime.Serialization;

namespace Dratavo.CloudLink.Abstractions.LegacyContracts.CmxServices.Requests
{
    /// <summary>
    /// Represents the request for CmxInfo.
    /// </summary>
    [DataContract]
    public class CmxInfo
    {
        /// <summary>
        /// Gets or sets the server URL.
        /// </summary>
        /// <value>The server URL.</value>
        [DataMember]
        public string ServerUrl { get; set; }

        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        /// <value>The name of the user.</value>
        [DataMember]
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>The password.</value>
        [DataMember]
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the unique characteristic.
        /// </summary>
        /// <value>The unique characteristic.</value>
        [DataMember]
        public Guid UniqueCharacteristic { get; set; }
    }
}
