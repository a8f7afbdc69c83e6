using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Dratavo.HelpDesk.Framework.Client.MobiControl.Models
{
    /// <summary>
    /// Object contains the <see cref="McLicenseAttributes"/>.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [DataContract]
    public class McLicensingState
    {
        /// <summary>
        /// Gets or sets the license attributes.
        /// </summary>
        /// <value>
        /// The license attributes.
        /// </value>
        [DataMember(Name = "LicenseAttributes")]
        public McLicenseAttributes LicenseAttributes { get; set; }
    }
}
