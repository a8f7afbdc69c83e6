/*
 * Data contract that pairs an MC client id with a connection name.
 */
using System.Runtime.Serialization;
using Dratavo.HelpDesk.Framework.Configuration;

namespace Dratavo.HelpDesk.Service.Contracts.Account
{
    [DataContract]
    public class MCIntegrateConfiguration
    {
        [DataMember(Name = "mcClientId")]
        public string MCClientId { get; set; }

        /// <summary>
        /// The setting key is built with nameof and becomes
        /// MCIntegrateConfiguration.MCConnectionName, so renaming the class or the property changes
        /// the key.
        /// </summary>
        [DataMember(Name = "mcConnectionName")]
        [ConfigurationSetting(nameof(MCIntegrateConfiguration) + "." + nameof(MCConnectionName) )]
        public string MCConnectionName { get; set; }
    }
}
