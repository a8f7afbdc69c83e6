namespace Dratavo.Identity.Resources.Model.UserApiResponse
{
    /// <summary>
    /// User migration api response object with user id and user reference id
    /// </summary>
    public class UserMigrationApiResponse
    {
        /// <summary>
        /// User id.
        /// </summary>
        public int UserId { get; set; }

        /// <summary>
        /// User reference id.
        /// </summary>
        public string UserReferenceId { get; set; }
    }
}
