namespace Dratavo.HelpDesk.Service.Contracts.Ticket
{
    using System.Runtime.Serialization;
    using Dratavo.HelpDesk.Framework.Configuration;

    /// <summary>
    /// Tag settings.
    /// </summary>
    [DataContract]
    public class TagConfiguration
    {
        /// <summary>
        /// The nullable flags keep an unset setting (null) apart from an explicit false.
        /// </summary>
        [ConfigurationSetting("TagConfiguration.IsPreDefinedTagRequired")]
        [DataMember(Name = "isPreDefinedTagRequired")]
        public bool? IsPreDefinedTagRequired { get; set; }

        /// <summary>
        /// Each ConfigurationSetting key is the class name followed by the property name.
        /// </summary>
        [ConfigurationSetting("TagConfiguration.IsUserDefinedTagEnabled")]
        [DataMember(Name = "isUserDefinedTagEnabled")]
        public bool? IsUserDefinedTagEnabled { get; set; }
    }
}
