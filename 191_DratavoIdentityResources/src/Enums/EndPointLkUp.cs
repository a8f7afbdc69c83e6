/*
 * User endpoints take 1 to 5 and role endpoints 6 to 10 in the same verb order, so GETUSER 2 plus
 * 5 gives GETROLE 7.
 */
namespace Dratavo.Identity.Resources.Enums
{
    /// <summary>
    /// EndPoint Types
    /// </summary>
    public enum EndPointLkUp
    {
        CREATEUSER = 1,
        GETUSER = 2,
        PUTUSER = 3,
        PATCHUSER = 4,
        DELETEUSER = 5,
        CREATEROLE = 6,
        GETROLE = 7,
        PUTROLE = 8,
        PATCHROLE = 9,
        DELETEROLE = 10,
    }
}
