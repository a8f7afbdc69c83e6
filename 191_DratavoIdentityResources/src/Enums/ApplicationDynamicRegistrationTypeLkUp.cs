/*
 * Lists two dynamic registration kinds numbered from 1, so zero names neither.
 */
namespace Dratavo.Identity.Resources.Enums
{
    /// <summary>
    /// LK: ACT_DYNAMIC_REG_TYPE
    /// </summary>
    public enum ApplicationDynamicRegistrationTypeLkUp
    {
        OAUTH = 1,
        OPENID = 2,
    }
}
