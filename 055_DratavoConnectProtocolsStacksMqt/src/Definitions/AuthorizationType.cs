
/*
 * Enumerates authorization kinds, each pinned to an explicit integer value.
 */
namespace Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities.Definitions
{
    public enum AuthorizationType
    {
        /// <summary>
        /// Being zero, this is the value of any uninitialized AuthorizationType.
        /// </summary>
        NoSecurity = 0,
        Basic = 1,
        AccessToken = 2,
        Certificate = 3
    }
}
