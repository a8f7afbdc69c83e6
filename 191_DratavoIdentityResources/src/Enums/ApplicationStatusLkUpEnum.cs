/*
 * Lists application status codes 1 to 6; zero, the enum default, matches no named status.
 */
namespace Dratavo.Identity.Resources.Enums
{
    /// <summary>
    /// LK: ACT_STATUS
    /// </summary>
    public enum ApplicationStatusLkUpEnum
    {
        ACTIVE = 1,
        INACTIVE = 2,
        DRAFT = 3,
        ACTIVEERRROR = 4,
        INACTIVEERROR = 5,
        DEACTIVATEDBYAPI = 6
    }
}
