/*
 * Defines numbered permission codes for groups, users, applications, roles, companies, identity
 * provider registration and connections. Each value is set explicitly, so every name keeps a
 * stable integer no matter how the members are ordered.
 */
namespace Dratavo.Identity.Resources.Enums
{
    /// <summary>
    /// Permission
    /// </summary>
    public enum PermissionEnum
    {
        /// <summary>
        /// Numbering starts at 1 and runs to 31 without gaps, so default(PermissionEnum), which is
        /// 0, matches no member. Any stored integer form depends on these numbers staying
        /// unchanged.
        /// </summary>
        VIEWGROUP = 1,
        CREATELOCALGROUP = 2,
        EDITGROUP = 3,
        DELETEGROUP = 4,
        CREATELDAPUSERGROUP = 5,
        CREATEIDPGROUP = 6,
        CREATEUSER = 7,
        VIEWAPPLICATION = 8,
        VIEWUSER = 9,
        CREATEAPPLICATION = 10,
        GETAPPLICATION = 11,
        GETROLES = 12,
        ACCESSUSERSCREEN = 13,
        DELETEUSER = 14,
        CREATECOMPANY = 15,
        REGISTERIDP = 16,
        GETCOMPANY = 17,
        CONFIGURELDAP = 18,
        MANAGEROLES = 19,
        VIEWCONNECTIONS = 20,
        EDITCONNECTION = 21,
        CHECKCONNECTION = 22,
        ACTIVATECONNECTIONS = 23,
        DEACTIVATECONNECTIONS = 24,
        DELETECONNECTION = 25,
        EDITCOMPANY = 26,
        ASSIGNAPPLICATIONTOCOMPANY = 27,
        ACTIVATECOMPANY = 28,
        DEACTIVATECOMPANY = 29,
        DELETECOMPANY = 30,
        UNLOCKUSER = 31,
    }
}
