/*
 * Supplies tickets as resources to the access-control framework. GetResource looks the ticket up
 * by its prefixed id but returns a newly constructed TicketModel, and GetExtendedResource also
 * returns a new TicketModel, whatever entity it is given.
 */
using Dratavo.HelpDesk.Service.Ticket.Database.Interface;

namespace Dratavo.HelpDesk.Service.Ticket.RestApi.Providers
{
    using Dratavo.HelpDesk.Framework.AccessControl.Providers;
    using Dratavo.HelpDesk.Service.Contracts.Ticket;

    public class TicketAccessControlResourceProvider : IAccessControlResourceProvider<TicketModel>
    {
        private IIncidentTicketDataWrapper TicketDataProvider { get; set; }

        /// <summary>
        /// The getter always returns true, and the setter ignores its value.
        /// </summary>
        public bool HasExtendedData
        {
            get { return true; }
            set { }
        }

        public TicketAccessControlResourceProvider(IIncidentTicketDataWrapper ticketDataProvider)
        {
            TicketDataProvider = ticketDataProvider;
        }

        public TicketModel GetResource(string id)
        {
            // The result of the lookup is not kept; the caller gets a new TicketModel.
            TicketDataProvider.GetByPrefixedId(id, false);
            return new TicketModel();
        }

        public TicketModel GetExtendedResource(TicketModel entity)
        {
            return new TicketModel();
        }
    }
}
