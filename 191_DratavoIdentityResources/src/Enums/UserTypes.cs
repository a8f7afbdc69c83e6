namespace Dratavo.Identity.Resources.Enums
{
    /// <summary>
    /// User type enum
    /// </summary>
    public enum UserTypes
    {
        /// <summary>
        /// Tenant administrator.
        /// </summary>
        TenantAdministrator = 2,

        /// <summary>
        /// Application user.
        /// </summary>
        ApplicationUser = 3
    }
}
