/*
 * Request passed to GetDevicesByName: a name pattern, group id, criteria source and custom data
 * key; Family and FilterId are nullable, so either may be absent.
 */
using System.Net.Http;
using System.Runtime.Serialization;

namespace Dratavo.HelpDesk.Framework.Client.MobiControl.Models
{
    [DataContractAttribute()]
    public class McSearchDevicesRequest
    {

        [DataMemberAttribute()]
        public string Pattern { get; set; }

        [DataMemberAttribute()]
        public string GroupId { get; set; }

        [DataMemberAttribute()]
        public int? Family { get; set; }

        [DataMemberAttribute()]
        public int? FilterId { get; set; }

        [DataMemberAttribute()]
        public int CriteriaSource  { get; set; }

        [DataMemberAttribute()]
        public string CustomDataKey { get; set; }
    }
}
