using System.Runtime.Serialization;
using Dratavo.HelpDesk.Framework.Configuration;

namespace Dratavo.HelpDesk.Service.Contracts.Account
{
    [DataContract]
    public class ValraNixUri
    {
        /// <summary>
        /// A single full address, whereas ValraNixUriParts assembles one from parts.
        /// </summary>
        [ConfigurationSetting("ValraNix.Uri"), DataMember(Name = "uri")]
        public string Uri { get; set; }
    }
}
