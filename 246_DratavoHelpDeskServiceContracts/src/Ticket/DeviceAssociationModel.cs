namespace Dratavo.HelpDesk.Service.Contracts.Ticket
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A device associated with a ticket.
    /// </summary>
    [DataContract]
    public class DeviceAssociationModel
    {
        /// <summary>
        /// The empty constructor leaves both ids null.
        /// </summary>
        public DeviceAssociationModel()
        {
        }

        /// <summary>
        /// The device id comes first and the ticket id second, and both are strings.
        /// </summary>
        public DeviceAssociationModel(string deviceId, string ticketId)
        {
            DeviceId = deviceId;
            TicketId = ticketId;
        }

        [DataMember(Name = "deviceId")]
        public string DeviceId { get; set; }

        [DataMember(Name = "ticketId")]
        public string TicketId { get; set; }
    }
}
