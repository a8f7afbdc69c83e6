using System.Runtime.Serialization;

namespace Dratavo.Identity.Resources.Enums
{
    /// <summary>
    /// Enum for all possible application actions
    /// </summary>
    public enum ApplicationActionTypes
    {
        /// <summary>
        /// Activate application action
        /// </summary>
        [EnumMember(Value = "Activate")]
        ACTIVATE = 1,

        /// <summary>
        /// Deactivate application action
        /// </summary>
        [EnumMember(Value = "Deactivate")]
        DEACTIVATE = 2
    }
}
