namespace Dratavo.HelpDesk.Service.Ticket.Database.Interface
{
    using System.CodeDom.Compiler;

    /// <summary>
    /// Entity object for table dbo.TicketDevice. Automatically generated.
    /// </summary>
    [GeneratedCode("NG Code Generator", "1.0")]
    public class TicketDeviceData
    {
        public int TicketDeviceId { get; set; }
        public int IncidentTicketId { get; set; }
        public string DeviceId { get; set; }
    }
}
