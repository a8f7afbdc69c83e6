namespace Dratavo.HelpDesk.Service.Ticket.Database.Interface
{
    using System;

    /// <summary>
    /// This class is a generated data. Updates to this file may cause incorrect behavior and will be lost if
    /// the code is regenerated.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NG Code Generator", "1.0")]
    [Flags]
    public enum TagGroupDataColumns : long
    {
        /// <summary>
        /// No columns.
        /// </summary>
        None            = 0,

        /// <summary>
        /// Ignore TagGroupId during updates.
        /// </summary>
        TagGroupId      = 1L << 0,

        /// <summary>
        /// Ignore Title during updates.
        /// </summary>
        Title           = 1L << 1,

        /// <summary>
        /// All columns.
        /// </summary>
        All             = -1L,
    }
}
