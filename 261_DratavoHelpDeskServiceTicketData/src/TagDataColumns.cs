namespace Dratavo.HelpDesk.Service.Ticket.Database.Interface
{
    using System;

    /// <summary>
    /// This class is a generated data. Updates to this file may cause incorrect behavior and will be lost if
    /// the code is regenerated.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NG Code Generator", "1.0")]
    [Flags]
    public enum TagDataColumns : long
    {
        /// <summary>
        /// No columns.
        /// </summary>
        None            = 0,

        /// <summary>
        /// Ignore TagId during updates.
        /// </summary>
        TagId           = 1L << 0,

        /// <summary>
        /// Ignore TagGroupId during updates.
        /// </summary>
        TagGroupId      = 1L << 1,

        /// <summary>
        /// Ignore Title during updates.
        /// </summary>
        Title           = 1L << 2,

        /// <summary>
        /// Ignore TagType during updates.
        /// </summary>
        TagType         = 1L << 3,

        /// <summary>
        /// All columns.
        /// </summary>
        All             = -1L,
    }
}
