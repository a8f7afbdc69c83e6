using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Dratavo.HelpDesk.Framework.Client.MobiControl.Models
{
    /// <inheritdoc />
    [ExcludeFromCodeCoverage]
    [DataContract]
    public class McDeviceActionCompatibilityReport
    {
        /// <summary>
        /// Gets or sets the incompatible.
        /// </summary>
        /// <value>
        /// The incompatible.
        /// </value>
        [DataMember]
        public IEnumerable<McDeviceIncompatibilityItem> Incompatible { get; set; }

        /// <summary>
        /// Gets or sets the action permission denied.
        /// </summary>
        /// <value>
        /// The action permission denied.
        /// </value>
        [DataMember]
        public IEnumerable<string> ActionPermissionDenied { get; set; }

        /// <summary>
        /// Gets or sets the compatible accessible devices.
        /// </summary>
        /// <value>
        /// The compatible accessible devices.
        /// </value>
        [DataMember]
        public IEnumerable<string> CompatibleAccessibleDevices { get; set; }

        /// <summary>
        /// Gets or sets the total incompatible or not permitted.
        /// </summary>
        /// <value>
        /// The total incompatible or not permitted.
        /// </value>
        [DataMember]
        public int? TotalIncompatibleOrNotPermitted { get; set; }
    }
}
