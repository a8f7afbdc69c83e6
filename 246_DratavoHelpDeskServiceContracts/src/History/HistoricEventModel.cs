namespace Dratavo.HelpDesk.Service.Contracts.History
{
    using System;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// One recorded change of an element: who, when, what, and the values before and after.
    /// </summary>
    public class HistoricEventModel
    {
        public int Id { get; set; }

        public DateTime CreationDate { get; set; }

        public int CreationUserId { get; set; }

        public string ElementId { get; set; }

        public string ParentId { get; set; }

        public string ElementType { get; set; }

        public string ElementAttribute { get; set; }

        public string ElementSource { get; set; }

        public string Operation { get; set; }

        public JObject NewValue { get; set; }

        public JObject OldValue { get; set; }
    }
}
