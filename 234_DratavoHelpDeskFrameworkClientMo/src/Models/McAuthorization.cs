using System.Runtime.Serialization;

namespace Dratavo.HelpDesk.Framework.Client.MobiControl.Models
{
    /// <inheritdoc />
    [DataContract]
    public class McAuthorization
    {
        /// <summary>
        /// Gets or sets the friendlyname.
        /// </summary>
        /// <value>
        /// The friendlyname.
        /// </value>
        [DataMember]
        public string FriendlyName { get; set; }
    }
}
