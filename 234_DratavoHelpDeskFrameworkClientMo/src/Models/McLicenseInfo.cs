using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Dratavo.HelpDesk.Framework.Client.MobiControl.Models
{
    /// <summary>
    /// Object contains the data about <see cref="McLicenseInfo"/>.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [DataContract]
    public class McLicenseInfo
    {
        /// <summary>
        /// Gets or sets the <see cref="McLicenseActivationState"/>.
        /// </summary>
        /// <value>
        /// The license activation state.
        /// </value>
        [DataMember(Name = "ActivationState")]
        public McLicenseActivationState ActivationState { get; set; }
    }
}
