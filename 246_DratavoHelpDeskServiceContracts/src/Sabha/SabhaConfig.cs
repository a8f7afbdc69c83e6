/*
 * Data contract that holds a single Sabha base URI as a string.
 */
using System.Runtime.Serialization;

namespace Dratavo.HelpDesk.Service.Contracts.Sabha
{
    [DataContract]
    public class SabhaConfig
    {
        [DataMember(Name = "baseUri")]
        public string BaseUri { get; set; }
    }
}
