/*
 * Severity levels for notifications, serialized by member name: unspecified, info or error.
 */
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.AndroidWork.NotificationSet
{
    [DataContract]
    public enum Severity
    {
        [EnumMember]
        Unspecified,

        [EnumMember]
        Info,

        [EnumMember]
        Error,
    }
}
