using System.Runtime.Serialization;

namespace Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Requests
{
    /// <summary>
    /// Represents a request by an search expression.
    /// </summary>
    [DataContract]
    public class SearchExpressionRequest : RoutableRequest
    {
        /// <summary>
        /// The expression to be used in the search.
        /// </summary>
        /// <value>The expression</value>
        [DataMember]
        public string Expression { get; set; }
    }
}
