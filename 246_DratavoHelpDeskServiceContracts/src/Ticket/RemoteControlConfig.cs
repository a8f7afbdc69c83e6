namespace Dratavo.HelpDesk.Service.Contracts.Ticket
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Remote-control settings of the ticket service.
    /// </summary>
    [DataContract]
    public class RemoteControlConfig
    {
    }
}
