using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Dratavo.HelpDesk.Framework.Client.MobiControl.Models
{
    /// <summary>
    /// Object contains a deployment server info.
    /// </summary>
    [DataContract]
    public class McDeploymentServer
    {
        /// <summary>
        /// Gets or sets the device management address.    
        /// </summary>
        /// <value>
        /// The device management address.
        /// </value>
        [DataMember]
        public string DeviceManagementAddress { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="McDeploymentServer"/> is connected.
        /// </summary>
        /// <value>
        ///   <c>true</c> if connected; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsConnected { get; set; }

        /// <summary>
        /// Gets or sets the primary management address.
        /// </summary>
        /// <value>
        /// The primary management address.
        /// </value>
        [DataMember]
        public string PrimaryManagementAddress { get; set; }

        /// <summary>
        /// Gets or sets the secondary management address.
        /// </summary>
        /// <value>
        /// The secondary management address.
        /// </value>
        [DataMember]
        public string SecondaryManagementAddress { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        [DataMember]
        public McServerStatus Status { get; set; }
    }
}
