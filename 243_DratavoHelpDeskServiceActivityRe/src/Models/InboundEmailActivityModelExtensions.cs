/*
 * Maps an inbound email activity between its database record and its REST model. ToModel layers
 * subject, body, status and the HTML flag over the shared fields of the general activity. ToData
 * writes the id and these four fields only, and it needs the model to carry an id.
 */
using System;
using Dratavo.HelpDesk.Service.Activity.Database.Interface;
using Dratavo.HelpDesk.Service.Contracts.Activity;
using Dratavo.HelpDesk.Framework.Core;

namespace Dratavo.HelpDesk.Service.Activity.RestApi.Models
{
    public static class InboundEmailActivityModelExtensions
    {
        public static InboundEmailActivityModel ToModel(this InboundEmailActivityData inboundEmailActivity,
            ActivityModel generalActivity)
        {
            if (inboundEmailActivity == null)
            {
                throw new ArgumentNullException("inboundEmailActivity");
            }

            var inboundEmailActivityModel = new InboundEmailActivityModel();
            // Shared fields come from generalActivity, which is not null-checked. The email fields
            // are set after it.
            inboundEmailActivityModel.SetValues(generalActivity);
            inboundEmailActivityModel.Subject = inboundEmailActivity.Subject;
            inboundEmailActivityModel.Body = inboundEmailActivity.Body;
            inboundEmailActivityModel.Status = inboundEmailActivity.Status;
            inboundEmailActivityModel.IsHtml = inboundEmailActivity.IsHtml;

            return inboundEmailActivityModel;
        }

        public static InboundEmailActivityData ToData(this InboundEmailActivityModel inboundEmailActivity)
        {
            if (inboundEmailActivity == null)
            {
                throw new ArgumentNullException("inboundEmailActivity");
            }

            // ActivityId.Value throws InvalidOperationException for a model with a null id. There
            // is no -1 fallback as in the general converter.
            var inboundEmailActivityData = new InboundEmailActivityData
            {
                ActivityId = inboundEmailActivity.ActivityId.Value,
                Subject = inboundEmailActivity.Subject,
                Body = inboundEmailActivity.Body,
                Status = inboundEmailActivity.Status,
                IsHtml = inboundEmailActivity.IsHtml
            };

            return inboundEmailActivityData;
        }
    }
}
