/*
 * Maps an outbound email activity between its database record and its REST model. Only the body
 * and status are specific to this type. ToModel adds them to the shared fields of the general
 * activity, and ToData stores them with the id.
 */
using System;
using Dratavo.HelpDesk.Service.Activity.Database.Interface;
using Dratavo.HelpDesk.Service.Contracts.Activity;
using Dratavo.HelpDesk.Framework.Core;

namespace Dratavo.HelpDesk.Service.Activity.RestApi.Models
{
    public static class OutboundEmailActivityModelExtensions
    {
        public static OutboundEmailActivityModel ToModel(this OutboundEmailActivityData outboundEmailActivity,
            ActivityModel generalActivity)
        {
            if (outboundEmailActivity == null)
            {
                throw new ArgumentNullException("outboundEmailActivity");
            }

            var outboundEmailActivityModel = new OutboundEmailActivityModel();
            // Shared fields come from generalActivity, which is not null-checked; body and status
            // follow.
            outboundEmailActivityModel.SetValues(generalActivity);
            outboundEmailActivityModel.Body = outboundEmailActivity.Body;
            outboundEmailActivityModel.Status = outboundEmailActivity.Status;

            return outboundEmailActivityModel;
        }

        public static OutboundEmailActivityData ToData(this OutboundEmailActivityModel outboundEmailActivity)
        {
            if (outboundEmailActivity == null)
            {
                throw new ArgumentNullException("outboundEmailActivity");
            }

            // ActivityId.Value throws InvalidOperationException on a null id. Unlike the inbound
            // email record, this one carries no subject or HTML flag.
            var outboundEmailActivityData = new OutboundEmailActivityData
            {
                ActivityId = outboundEmailActivity.ActivityId.Value,
                Body = outboundEmailActivity.Body,
                Status = outboundEmailActivity.Status
            };

            return outboundEmailActivityData;
        }
    }
}
