namespace Dratavo.Identity.Resources.Model
{
    /// <summary>
    /// The defaults ask for page 1 with 100 records per page. Neither value is range-checked here.
    /// </summary>
    public class MigrationFilterParams
    {
        /// <summary>
        /// Number of records to be returned per page
        /// </summary>
        public int PageSize { get; set; } = 100;

        /// <summary>
        /// Number of the page to be returned
        /// </summary>
        public int PageNumber { get; set; } = 1;
    }
}
