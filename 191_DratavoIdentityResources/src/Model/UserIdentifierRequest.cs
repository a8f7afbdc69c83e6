using Dratavo.Identity.Resources.Enums;

namespace Dratavo.Identity.Resources.Model
{
    /// <summary>
    /// Both properties are settable and unchecked, so Identifier may be null.
    /// </summary>
    public class UserIdentifierRequest
    {
        /// <summary>
        /// Gets the device identifier.
        /// </summary>
        public string Identifier { get; set; }

        /// <summary>
        /// Gets the device type.
        /// </summary>
        public DeviceType DeviceType { get; set; }
    }
}
