/*
 * Handles inbound email activities by adding a list of recipient addresses on top of the generic
 * typed activity provider. Reads go through the base class first. They then fill Recipients from
 * the activity email address rows whose role is recipient, compared without case. Creation checks
 * the sender and defaults the status before the base insert, and InsertRelatedData writes one
 * address row with role recipient per recipient. Mapping between model and data is delegated to
 * ToModel and ToData on those types.
 */
namespace Dratavo.HelpDesk.Service.Activity.RestApi.Providers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Dratavo.HelpDesk.Framework.Core;
    using Dratavo.HelpDesk.Service.Activity.Database.Interface;
    using Dratavo.HelpDesk.Service.Activity.RestApi.Models;
    using Dratavo.HelpDesk.Service.Contracts.Activity;

    using log4net;

    public class InboundEmailActivityProvider : ActivityTypeProvider<InboundEmailActivityModel, InboundEmailActivityData>
    {
        /// <summary>
        /// Default Status for a new activity when none is given.
        /// </summary>
        private const string ReceivedStatus = "received";
        private static readonly ILog Log = LogManager.GetLogger(typeof(InboundEmailActivityProvider));

        public InboundEmailActivityProvider(
            IActivityDataProvider activityDataProvider,
            IActivityTypeDataProvider inboundEmailActivityDataProvider,
            IActivityEmailAddressDataProvider activityEmailDataProvider)
            : base(activityDataProvider, inboundEmailActivityDataProvider)
        {
            this.ActivityEmailDataProvider = activityEmailDataProvider;
        }

        /// <summary>
        /// Used both to read address rows and to insert recipient rows.
        /// </summary>
        private IActivityEmailAddressDataProvider ActivityEmailDataProvider { get; set; }

        public override ActivityModel GetActivity(ActivityModel generalActivity, Dratavo.HelpDesk.Framework.Security.Operation operation)
        {
            Log.TraceBegin();

            // The cast throws if the base returns a model of another type. A null result skips the
            // recipient lookup and is returned as is.
            var inboundActivity = (InboundEmailActivityModel)base.GetActivity(generalActivity, operation);
            if (inboundActivity != null)
            {
                // Looks up address rows for this single activity, so its ActivityId must already
                // hold a value.
                var recipients = this.ActivityEmailDataProvider.GetByfk_ActivityEmail_Activity(new[] { inboundActivity.ActivityId.Value });

                // Rows with any role other than recipient are dropped, and the remaining addresses
                // keep the order the data provider returned.
                inboundActivity.Recipients = recipients.Where(address => IsRecipient(address)).Select(recipient => recipient.EmailAddress).ToList();
            }

            Log.TraceEnd();
            return inboundActivity;
        }

        public override IEnumerable<ActivityModel> GetActivities(IEnumerable<ActivityModel> generalActivities)
        {
            Log.TraceBegin();

            // ToList runs the base query once, so the models updated below are the same objects
            // that are returned.
            var inboundActivities = base.GetActivities(generalActivities).Cast<InboundEmailActivityModel>().ToList();

            if (inboundActivities.Any())
            {
                // One batched lookup covers every activity instead of one query per activity.
                var activityIds = inboundActivities.Select(activity => activity.ActivityId.Value).ToArray();

                // Example: rows (1, a, recipient), (1, b, sender) and (2, c, Recipient) give {1:
                // [a], 2: [c]}.
                var recipients = this.ActivityEmailDataProvider.GetByfk_ActivityEmail_Activity(activityIds)
                    .Where(address => IsRecipient(address))
                    .GroupBy(address => address.ActivityId)
                    .ToDictionary(pair => pair.Key, pair => pair.Select(address => address.EmailAddress).ToList());

                List<string> activityRecipients;
                foreach (var activity in inboundActivities)
                {
                    // An activity with no recipient rows gets an empty list, so Recipients is
                    // never left null here.
                    if (!recipients.TryGetValue(activity.ActivityId.Value, out activityRecipients))
                    {
                        activityRecipients = new List<string>(); 
                    }

                    activity.Recipients = activityRecipients;
                }
            }

            Log.TraceEnd();
            return inboundActivities;
        }

        /// <summary>
        /// Checks run in order (null, wrong type, then blank sender), and each one throws before
        /// anything is written.
        /// </summary>
        public override ActivityModel CreateActivity(ActivityModel newActivity)
        {
            if (newActivity == null)
            {
                throw new ArgumentNullException("newActivity");
            }

            var inboundEmail = newActivity as InboundEmailActivityModel;

            if (inboundEmail == null)
            {
                throw new ArgumentException("Activity type is not supported by this provider", "newActivity");
            }

            if (string.IsNullOrWhiteSpace(inboundEmail.Sender))
            {
                throw new InvalidInputException(Properties.Resources.Error_InvalidInboundEmailActivity);
            }

            // Sender rejects whitespace-only text, but Status is defaulted only when null or
            // empty, so a whitespace-only Status is kept as given.
            if (string.IsNullOrEmpty(inboundEmail.Status))
            {
                inboundEmail.Status = ReceivedStatus;
            }

            return base.CreateActivity(newActivity);
        }

        protected override void InsertRelatedData(InboundEmailActivityModel activity)
        {
            Log.TraceBegin();
            // A null or empty Recipients inserts nothing, and duplicate addresses
            // produce duplicate rows.
            var recipients = (activity.Recipients ?? new List<string>()).Select(emailAddress => new ActivityEmailAddressData()
            {
                ActivityId = activity.ActivityId.Value,
                EmailAddress = emailAddress,
                Role = "recipient"
            });

            // The Select is lazy, so each row is built as the loop reaches it and inserted one
            // call at a time in list order. ActivityId must already hold a value when this runs.
            foreach (var recipient in recipients)
            {
                this.ActivityEmailDataProvider.Insert(recipient);
            }

            Log.TraceEnd();
        }

        protected override InboundEmailActivityModel ToModel(ActivityModel generalActivity, InboundEmailActivityData data)
        {
            return data.ToModel(generalActivity);
        }

        protected override InboundEmailActivityData ToData(InboundEmailActivityModel model)
        {
            return model.ToData();
        }

        /// <summary>
        /// Compares without case, so stored roles such as Recipient still count alongside the
        /// lowercase value written by InsertRelatedData.
        /// </summary>
        private static bool IsRecipient(ActivityEmailAddressData address)
        {
            return string.Equals("recipient", address.Role, StringComparison.OrdinalIgnoreCase);
        }
    }
}
