namespace Dratavo.Identity.Resources.Model.ApplicationApiResponse
{
    /// <summary>
    /// Application migration api response
    /// </summary>
    public class ApplicationMigrationApiResponse
    {
        /// <summary>
        /// Application id.
        /// </summary>
        public int ApplicationId { get; set; }

        /// <summary>
        /// Application reference id.
        /// </summary>
        public string ApplicationReferenceId { get; set; }
    }
}
