using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Dratavo.HelpDesk.Framework.Client.MobiControl.Models
{
    /// <summary>
    /// Object contains the data about installation and registration counts.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [DataContract]
    public class McLicenseAttributes
    {
        /// <summary>
        /// Gets or sets the registration code.
        /// </summary>
        /// <value>
        /// The registration code.
        /// </value>
        [DataMember(Name = "RegistrationCode")]
        public string RegistrationCode { get; set; }

        /// <summary>
        /// Gets or sets the installation identifier.
        /// </summary>
        /// <value>
        /// The installation identifier.
        /// </value>
        [DataMember(Name = "InstallationId")]
        public string InstallationId { get; set; }
    }
}
