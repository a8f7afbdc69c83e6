namespace Dratavo.HelpDesk.Service.Contracts.Ticket
{
    using System.Runtime.Serialization;
    using Dratavo.HelpDesk.Framework.Configuration;

    /// <summary>
    /// Ticket settings.
    /// </summary>
    [DataContract]
    public class TicketConfig
    {
        /// <summary>
        /// These members are not nullable, unlike TagConfiguration. An unset value reads as 0,
        /// false or null.
        /// </summary>
        [ConfigurationSetting("TicketConfig.TicketSearchResultsMax")]
        [DataMember(Name = "ticketSearchResultsMax")]
        public int TicketSearchResultsMax { get; set; }

        /// <summary>
        /// This is the only string setting here, so an unset value is null, not empty.
        /// </summary>
        [ConfigurationSetting("TicketConfig.TicketIdPrefixString")]
        [DataMember(Name = "ticketIdPrefixString")]
        public string TicketIdPrefixString { get; set; }

        [ConfigurationSetting("TicketConfig.UpdateReporterOnOpenTicket")]
        [DataMember(Name = "updateReporterOnOpenTicket")]
        public bool UpdateReporterOnOpenTicket { get; set; }

        [ConfigurationSetting("TicketConfig.IsNoteRequiredOnResolve")]
        [DataMember(Name = "isNoteRequiredOnResolve")]
        public bool IsNoteRequiredOnResolve { get; set; }
    }
}
