namespace Dratavo.HelpDesk.Service.History.Database.Interface
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.SqlClient;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Defines the columns of the <see cref="HistoryData" />.
    /// </summary>
    [Flags]
    [GeneratedCode("NG Code Generator", "1.0")]
    public enum HistoryDataColumns : long
    {
        /// <summary>
        /// All columns are flagged.
        /// </summary>
        All = -1L,

        /// <summary>
        /// All columns are unflagged.
        /// </summary>
        None = 0L,

        /// <summary>
        /// Defines the CreationDate column.
        /// </summary>
        CreationDate = 1L,

        /// <summary>
        /// Defines the Id column.
        /// </summary>
        Id = 2L,

        /// <summary>
        /// Defines the CreationUserId column.
        /// </summary>
        CreationUserId = 4L,

        /// <summary>
        /// Defines the ElementId column.
        /// </summary>
        ElementId = 8L,

        /// <summary>
        /// Defines the ParentId column.
        /// </summary>
        ParentId = 16L,

        /// <summary>
        /// Defines the ElementType column.
        /// </summary>
        ElementType = 32L,

        /// <summary>
        /// Defines the ElementAttribute column.
        /// </summary>
        ElementAttribute = 64L,

        /// <summary>
        /// Defines the ElementSource column.
        /// </summary>
        ElementSource = 128L,

        /// <summary>
        /// Defines the Operation column.
        /// </summary>
        Operation = 256L,

        /// <summary>
        /// Defines the NewValue column.
        /// </summary>
        NewValue = 512L,

        /// <summary>
        /// Defines the OldValue column.
        /// </summary>
        OldValue = 1024L,
    }
}
