using System.Runtime.Serialization;

namespace Dratavo.Identity.Resources.Enums
{
    /// <summary>
    /// Enum for One Communication Compatibility Status.
    /// </summary>
    public enum OneCommunicationCompatibilityLkUpEnum
    {
        /// <summary>
        /// The lower-case text is what goes on the wire with EnumMember support. Parsing a
        /// different case depends on the converter's settings.
        /// </summary>
        [EnumMember(Value = "compatible")]
        COMPATIBLE = 1,

        /// <summary>
        /// INCOMPATIBLE serializes as "incompatible". Its number is 2, and 0 is not defined.
        /// </summary>
        [EnumMember(Value = "incompatible")]
        INCOMPATIBLE = 2
    }
}
