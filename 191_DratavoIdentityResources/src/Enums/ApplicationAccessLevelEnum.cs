/*
 * Lists the two access levels an application can have, each written as a readable phrase by
 * serializers that honour EnumMember.
 */
using System.Runtime.Serialization;

namespace Dratavo.Identity.Resources.Enums
{
    /// <summary>
    /// SIM -> Apps, Access Level
    /// </summary>

    public enum ApplicationAccessLevelEnum
    {
        [EnumMember(Value = "Global application")]
        GLOBALAPPLICATION = 1,
        [EnumMember(Value = "Local application")]
       LOCALAPPLICATION = 2,
    }
}
