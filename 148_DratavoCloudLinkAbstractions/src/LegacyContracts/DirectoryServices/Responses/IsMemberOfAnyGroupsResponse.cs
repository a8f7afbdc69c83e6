namespace Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Responses
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A response object the contains a True/False depending if the user is member of any group.
    /// </summary>
    [DataContract]
    public class IsMemberOfAnyGroupsResponse
    {
        /// <summary>
        /// Gets or sets a flag value depending if the user is member of any group.
        /// </summary>
        [DataMember]
        public bool Result { get; set; }
    }
}
