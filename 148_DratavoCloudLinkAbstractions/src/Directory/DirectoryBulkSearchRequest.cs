using System.Collections.Generic;

namespace Dratavo.CloudLink.Abstractions.Directory
{
    /// <summary>
    /// Directory search request criteria.
    /// </summary>
    public class DirectoryBulkSearchRequest : DirectorySearchRequest
    {
        /// <summary>
        /// Search Criteria List.
        /// </summary>
        public List<string> SearchCriteriaList { get; set; }
    }
}
