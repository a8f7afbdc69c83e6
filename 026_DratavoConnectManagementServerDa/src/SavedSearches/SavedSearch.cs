using System;

namespace Dratavo.Connect.ManagementServer.DataStructures.SavedSearches
{
    /// <summary>
    /// A named search whose filter is stored as JSON in Query.
    /// </summary>
    public class SavedSearch : IDatabaseEntity
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Query { get; set; }

        public bool ContainsCustomAttribute { get; set; }

        public SavedSearchType SearchType { get; set; }

        public DateTimeOffset LastModifiedDate { get; set; }

        public SavedSearch Clone() => (SavedSearch)MemberwiseClone();
    }
}
