using System;
using System.Runtime.Serialization;


namespace Dratavo.HelpDesk.Framework.Client.MobiControl.Models
{
    /// <inheritdoc />
    [DataContract]
    public class McAsset
    {
        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        [DataMember(Name = "Type")]
        public string AssetType { get; set; }

        /// <summary>
        /// Gets or sets the reference identifier.
        /// </summary>
        /// <value>
        /// The reference identifier.
        /// </value>
        [DataMember]
        public string RefId { get; set; }
    }
}
