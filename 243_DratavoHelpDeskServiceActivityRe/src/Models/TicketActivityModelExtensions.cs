/*
 * Maps a ticket activity, whose only specific field is the ticket id, between its database record
 * and its REST model.
 */
using System;
using Dratavo.HelpDesk.Service.Activity.Database.Interface;
using Dratavo.HelpDesk.Service.Contracts.Activity;

namespace Dratavo.HelpDesk.Service.Activity.RestApi.Models
{
    public static class TicketActivityModelExtensions
    {
        public static TicketActivityModel ToModel(this TicketActivityData ticketActivity,
            ActivityModel generalActivity)
        {
            if (ticketActivity == null)
            {
                throw new ArgumentNullException("ticketActivity");
            }

            var ticketActivityModel = new TicketActivityModel();
            // Shared fields come from generalActivity, which is not null-checked here.
            ticketActivityModel.SetValues(generalActivity);
            ticketActivityModel.TicketId = ticketActivity.TicketId;

            return ticketActivityModel;
        }

        public static TicketActivityData ToData(this TicketActivityModel ticketActivity)
        {
            if (ticketActivity == null)
            {
                throw new ArgumentNullException("ticketActivity");
            }

            // ActivityId.Value throws InvalidOperationException for a model without an id.
            var ticketActivityData = new TicketActivityData
            {
                ActivityId = ticketActivity.ActivityId.Value,
                TicketId = ticketActivity.TicketId
            };

            return ticketActivityData;
        }
    }
}
