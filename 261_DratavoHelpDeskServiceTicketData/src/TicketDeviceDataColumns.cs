namespace Dratavo.HelpDesk.Service.Ticket.Database.Interface
{
    using System;

    /// <summary>
    /// This class is a generated data. Updates to this file may cause incorrect behavior and will be lost if
    /// the code is regenerated.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NG Code Generator", "1.0")]
    [Flags]
    public enum TicketDeviceDataColumns : long
    {
        /// <summary>
        /// No columns.
        /// </summary>
        None            = 0,

        /// <summary>
        /// Ignore TicketDeviceId during updates.
        /// </summary>
        TicketDeviceId  = 1L << 0,

        /// <summary>
        /// Ignore IncidentTicketId during updates.
        /// </summary>
        IncidentTicketId = 1L << 1,

        /// <summary>
        /// Ignore DeviceId during updates.
        /// </summary>
        DeviceId        = 1L << 2,
    }
}
