namespace Dratavo.HelpDesk.Service.History.Database.Interface
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.SqlClient;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Defines the <see cref="HistoryData" /> properties.
    /// </summary>
    [GeneratedCode("NG Code Generator", "1.0")]
    public class HistoryData
    {
        /// <summary>
        /// Gets or sets the CreationDate.
        /// </summary>
        public DateTime CreationDate { get; set; }

        /// <summary>
        /// Gets or sets the Id.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the CreationUserId.
        /// </summary>
        public int CreationUserId { get; set; }

        /// <summary>
        /// Gets or sets the ElementId.
        /// </summary>
        public string ElementId { get; set; }

        /// <summary>
        /// Gets or sets the ParentId.
        /// </summary>
        public string ParentId { get; set; }

        /// <summary>
        /// Gets or sets the ElementType.
        /// </summary>
        public string ElementType { get; set; }

        /// <summary>
        /// Gets or sets the ElementAttribute.
        /// </summary>
        public string ElementAttribute { get; set; }

        /// <summary>
        /// Gets or sets the ElementSource.
        /// </summary>
        public string ElementSource { get; set; }

        /// <summary>
        /// Gets or sets the Operation.
        /// </summary>
        public string Operation { get; set; }

        /// <summary>
        /// Gets or sets the NewValue.
        /// </summary>
        public string NewValue { get; set; }

        /// <summary>
        /// Gets or sets the OldValue.
        /// </summary>
        public string OldValue { get; set; }
    }
}
