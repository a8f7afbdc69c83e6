namespace Dratavo.CloudLink.Abstractions.Directory
{
    /// <summary>
    /// Directory search request criteria.
    /// </summary>
    public class DirectorySearchRequest
    {
        /// <summary>
        /// Directory token.
        /// </summary>
        public string DirectoryToken { get; set; }

        /// <summary>
        /// Search Criteria.
        /// </summary>
        public string SearchCriteria { get; set; }
    }
}
