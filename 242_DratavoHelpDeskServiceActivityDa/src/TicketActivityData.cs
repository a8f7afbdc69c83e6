/*
 * Holds one ticket activity: its activity id and ticket id, plus UpdateDate and Status, which are
 * marked Obsolete so any code using them gets a warning at build time.
 */
namespace Dratavo.HelpDesk.Service.Activity.Database.Interface
{
    using System;

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("NG Code Generator", "1.0")]
    public class TicketActivityData : IActivityTypeData
    {
        [Obsolete("UpdateDate for tickets is no longer tracked by the activity service")]
        public System.Nullable<System.DateTime> UpdateDate { get; set; }

        public int ActivityId { get; set; }

        public string TicketId { get; set; }

        [Obsolete("Ticket Status is no longer tracked by the activity service")]
        public string Status { get; set; }
    }
}
