namespace Dratavo.HelpDesk.Service.Ticket.Database.Interface
{
    using System;

    /// <summary>
    /// This class is a generated data. Updates to this file may cause incorrect behavior and will be lost if
    /// the code is regenerated.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NG Code Generator", "1.0")]
    [Flags]
    public enum TicketAssociationDataColumns : long
    {
        /// <summary>
        /// No columns.
        /// </summary>
        None            = 0,

        /// <summary>
        /// Ignore TicketAssociationId during updates.
        /// </summary>
        TicketAssociationId = 1L << 0,

        /// <summary>
        /// Ignore SourceIncidentTicketId during updates.
        /// </summary>
        SourceIncidentTicketId = 1L << 1,

        /// <summary>
        /// Ignore DestinationIncidentTicketId during updates.
        /// </summary>
        DestinationIncidentTicketId = 1L << 2,

        /// <summary>
        /// Ignore AssociationType during updates.
        /// </summary>
        AssociationType = 1L << 3,

        /// <summary>
        /// All columns.
        /// </summary>
        All             = -1L,
    }
}
