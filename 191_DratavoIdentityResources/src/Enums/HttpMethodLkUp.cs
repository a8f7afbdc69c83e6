/*
 * Numbers the five HTTP verbs from 1 to 5, and each EnumMember value gives serializers that honour
 * it the exact upper-case verb text.
 */
using System.Runtime.Serialization;

namespace Dratavo.Identity.Resources.Enums
{
    /// <summary>
    ///  Endpoint info HTTP types
    /// </summary>
    public enum HttpMethodLkUp
    {
        [EnumMember(Value = "POST")]
        POST = 1,
        [EnumMember(Value = "GET")]        
        GET = 2,
        [EnumMember(Value = "PUT")]
        PUT = 3,
        [EnumMember(Value = "PATCH")]
        PATCH = 4,
        [EnumMember(Value = "DELETE")]
        DELETE = 5
    }
}
