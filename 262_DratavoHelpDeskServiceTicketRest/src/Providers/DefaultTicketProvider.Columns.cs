namespace Dratavo.HelpDesk.Service.Ticket.RestApi.Providers
{
    using Database.Interface;

    public partial class DefaultTicketProvider
    {
        /// <summary>
        /// The columns an update leaves as stored: all but the given ones and the update date, which every update
        /// writes.
        /// </summary>
        private static IncidentTicketDataColumns IgnoreUpdateableColumnsExcept(IncidentTicketDataColumns columns)
        {
            return IncidentTicketDataColumns.All & ~(columns | IncidentTicketDataColumns.UpdateDate);
        }
    }
}
