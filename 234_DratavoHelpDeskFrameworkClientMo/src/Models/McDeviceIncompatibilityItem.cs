using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dratavo.HelpDesk.Framework.Client.MobiControl.Models
{
    /// <inheritdoc />
    [DataContract]
    public class McDeviceIncompatibilityItem
    {
        /// <summary>
        /// Gets or sets the count.
        /// </summary>
        /// <value>
        /// The count.
        /// </value>
        [DataMember]
        public int? Count { get; set; }

        /// <summary>
        /// Gets or sets the reason.
        /// </summary>
        /// <value>
        /// The reason.
        /// </value>
        [DataMember]
        public string Reason { get; set; }

        /// <summary>
        /// Gets or sets the identifiers.
        /// </summary>
        /// <value>
        /// The identifiers.
        /// </value>
        [DataMember]
        public IEnumerable<string> Identifiers { get; set; }

        /// <summary>
        /// This is nullable, like Count. A missing value in the payload stays null instead of
        /// becoming 0.
        /// </summary>
        [DataMember]
        public int? ErrorCode { get; set; }
    }
}
