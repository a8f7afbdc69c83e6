/*
 * Names three role management modes; values start at 1, so 0 names none.
 */
namespace Dratavo.Identity.Resources.Enums
{
    public enum RoleManagedTypeLkUp
    {
        MANAGEANDASSIGNBYIDP = 1,
        ASSIGNBYIDP = 2,
        SELFMANAGED = 3
    }
}
