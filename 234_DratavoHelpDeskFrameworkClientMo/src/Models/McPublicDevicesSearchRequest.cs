/*
 * Request body for SearchDevices: group path, filter, subgroup switch, ordering and skip/take
 * paging, each bound to a lower camel case member name.
 */
using System.Runtime.Serialization;

namespace Dratavo.HelpDesk.Framework.Client.MobiControl.Models
{ 
    /// <summary>
    /// MC device search request model.
    /// </summary>
    [DataContractAttribute()]
    public class McPublicDevicesSearchRequest
    {
        [DataMemberAttribute(Name = "groupPath")]
        public string GroupPath { get; set; }

        [DataMemberAttribute(Name = "filter")]
        public string Filter { get; set; }

        [DataMemberAttribute(Name = "includeSubgroups")]
        public bool IncludeSubgroups { get; set; }

        [DataMemberAttribute(Name = "order")]
        public string Order { get; set; }

        [DataMemberAttribute(Name = "skip")]
        public int Skip { get; set; }

        [DataMemberAttribute(Name = "take")]
        public int Take { get; set; }

        /// <summary>
        /// Has no DataMember attribute, so data contract serialization leaves it out of the request
        /// body.
        /// </summary>
        public string DeviceName { get; set; }
    }
}
