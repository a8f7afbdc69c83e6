namespace Dratavo.HelpDesk.Service.Ticket.Database.Interface
{
    using System;

    /// <summary>
    /// This class is a generated data. Updates to this file may cause incorrect behavior and will be lost if
    /// the code is regenerated.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NG Code Generator", "1.0")]
    [Flags]
    public enum TicketTagDataColumns : long
    {
        /// <summary>
        /// No columns.
        /// </summary>
        None            = 0,

        /// <summary>
        /// Ignore IncidentTicketId during updates.
        /// </summary>
        IncidentTicketId = 1L << 0,

        /// <summary>
        /// Ignore TagId during updates.
        /// </summary>
        TagId           = 1L << 1,

        /// <summary>
        /// All columns.
        /// </summary>
        All             = -1L,
    }
}
