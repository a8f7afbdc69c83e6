/*
 * Chooses the signed element, assertion or response; the default value 0 matches neither.
 */
namespace Dratavo.Identity.Resources.Enums
{
    public enum SignElementLkup
    {
        ASSERTION = 1,
        RESPONSE = 2
    }
}
