using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Dratavo.HelpDesk.Framework.Client.MobiControl.Models
{
    /// <inheritdoc />
    [ExcludeFromCodeCoverage]
    [DataContract]
    public class McCompatibilityActionInfo
    {
        /// <summary>
        /// Gets or sets the desired action.
        /// </summary>
        /// <value>
        /// The desired action.
        /// </value>
        [DataMember]
        public string DesiredAction { get; set; }

        /// <summary>
        /// Gets or sets the device ids.
        /// </summary>
        /// <value>
        /// The device ids.
        /// </value>
        [DataMember]
        public IEnumerable<string> DeviceIds { get; set; }
    }
}
