/*
 * Mirrors ApplicationDynamicRegistrationTypeLkUp's names and numbers, so an integer cast between
 * them keeps each member.
 */
namespace Dratavo.Identity.Resources.Enums
{
    /// <summary>
    /// DynamicRegistrationLkUp
    /// </summary>
    public enum DynamicRegistrationLkUp
    {
        OAUTH = 1,
        OPENID = 2,
    }
}
