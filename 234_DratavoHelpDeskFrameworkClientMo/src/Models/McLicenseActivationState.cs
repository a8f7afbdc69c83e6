using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Dratavo.HelpDesk.Framework.Client.MobiControl.Models
{
    /// <summary>
    /// Object contains the <see cref="McLicensingState"/>.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [DataContract]
    public class McLicenseActivationState
    {
        /// <summary>
        /// Gets or sets the license activation state.
        /// </summary>
        /// <value>
        /// The license activation state.
        /// </value>
        [DataMember(Name = "LicensingState")]
        public McLicensingState LicensingState { get; set; }
    }
}
