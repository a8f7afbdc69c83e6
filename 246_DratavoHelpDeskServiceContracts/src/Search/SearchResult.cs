namespace Dratavo.HelpDesk.Service.Contracts.Search
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// One page of search results and the total number of matches.
    /// </summary>
    [DataContract]
    public class SearchResult<T>
    {
        [DataMember(Name = "results")]
        public IEnumerable<T> Results { get; set; }

        [DataMember(Name = "total")]
        public int Total { get; set; }
    }
}
