/*
 * Serves outbound email activities on top of the generic activity type provider, which loads and
 * stores the shared activity fields. Recipient addresses live in a separate email address store as
 * rows tagged with a role. Reads attach only the rows whose role is "recipient", matched without
 * regard to case. Create validates the model, fills in a default status and hands off to the base
 * class. The InsertRelatedData hook writes one "recipient" row per address, and the ToModel and
 * ToData hooks convert between the model and the type-specific data.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.Security;
using Dratavo.HelpDesk.Service.Activity.Database.Interface;
using Dratavo.HelpDesk.Service.Activity.RestApi.Models;
using Dratavo.HelpDesk.Service.Activity.RestApi.Properties;
using Dratavo.HelpDesk.Service.Contracts.Activity;
using ActivityModel = Dratavo.HelpDesk.Service.Contracts.Activity.ActivityModel;
using ActivityEmailAddressData = Dratavo.HelpDesk.Service.Activity.Database.Interface.ActivityEmailAddressData;

#endregion

namespace Dratavo.HelpDesk.Service.Activity.RestApi.Providers
{
    public class OutboundEmailActivityProvider : ActivityTypeProvider<OutboundEmailActivityModel, OutboundEmailActivityData>
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(OutboundEmailActivityProvider));
        /// <summary>
        /// Assigned in CreateActivity only when the caller leaves Status null or empty.
        /// </summary>
        private const string SendingStatus = "sending";

        public OutboundEmailActivityProvider(IActivityDataProvider activityDataProvider, IActivityTypeDataProvider outboundEmailActivityDataProvider, IActivityEmailAddressDataProvider activityEmailDataProvider)
            : base(activityDataProvider, outboundEmailActivityDataProvider)
        {
            ActivityEmailDataProvider = activityEmailDataProvider;
        }

        /// <summary>
        /// Store of address rows keyed by activity id, read by both GetActivity overloads and
        /// written by InsertRelatedData.
        /// </summary>
        private IActivityEmailAddressDataProvider ActivityEmailDataProvider { get; set; }

        public override ActivityModel GetActivity(ActivityModel generalActivity, Operation operation)
        {
            Log.TraceBegin();
            
            // The cast assumes the base produced the model through this class's ToModel; a null
            // result skips the recipient lookup and is returned as null.
            var activity = (OutboundEmailActivityModel)base.GetActivity(generalActivity, operation);
            if (activity != null)
            {
                // The lookup takes a set of ids, so the single id is wrapped in a one-element
                // array; rows with other roles are dropped.
                var addresses = ActivityEmailDataProvider.GetByfk_ActivityEmail_Activity(new[] { activity.ActivityId.Value });
                activity.Recipients = addresses.Where(address => IsRecipient(address))
                        .Select(recipient => recipient.EmailAddress)
                        .ToList();
            }

            Log.TraceEnd();

            return activity;
        }

        public override IEnumerable<ActivityModel> GetActivities(IEnumerable<ActivityModel> generalActivities)
        {
            Log.TraceBegin();

            // Materialized once so that Any, the id projection and the loop do not enumerate the
            // base result again.
            var outboundEmailActivities = base.GetActivities(generalActivities)
                    .Cast<OutboundEmailActivityModel>()
                    .ToList();

            if (outboundEmailActivities.Any())
            {
                var outboundEmailActivityIds = outboundEmailActivities.Select(activity => activity.ActivityId.Value).ToArray();

                // One query for all activities instead of one per activity; e.g. rows
                // (7,"a",recipient), (7,"b",cc), (9,"c",RECIPIENT) give {7: ["a"], 9: ["c"]}.
                var emailsByOutboundEmailActivityId = ActivityEmailDataProvider.GetByfk_ActivityEmail_Activity(outboundEmailActivityIds)
                        .Where(address => IsRecipient(address))
                        .GroupBy(address => address.ActivityId)
                        .ToDictionary(pair => pair.Key, pair => pair.Select(address => address.EmailAddress).ToList());

                foreach (var activity in outboundEmailActivities)
                {
                    List<string> emailAddresses;
                    // Activities without recipient rows get an empty list, so every activity
                    // returned from this branch has Recipients set.
                    if (!emailsByOutboundEmailActivityId.TryGetValue(activity.ActivityId.Value, out emailAddresses))
                    {
                        emailAddresses = new List<string>();
                    }
                    activity.Recipients = emailAddresses;
                }
            }

            Log.TraceEnd();

            return outboundEmailActivities;
        }

        public override ActivityModel CreateActivity(ActivityModel newActivity)
        {
            if (newActivity == null)
            {
                throw new ArgumentNullException("newActivity");
            }

            var outboundEmailActivity = newActivity as OutboundEmailActivityModel;
            if (outboundEmailActivity == null)
            {
                throw new ArgumentException("Activity type is not supported by this provider", "newActivity");
            }

            // Creation is refused unless the activity is internal, has a non-empty body and lists
            // at least one recipient.
            if (!outboundEmailActivity.IsInternal || string.IsNullOrEmpty(outboundEmailActivity.Body) || outboundEmailActivity.Recipients.IsNullOrEmpty())
            {
                throw new InvalidInputException(Resources.Error_InvalidOutboundEmailActivity);
            }

            if (string.IsNullOrEmpty(outboundEmailActivity.Status))
            {
                outboundEmailActivity.Status = SendingStatus;
            }

            return base.CreateActivity(newActivity);
        }

        protected override void InsertRelatedData(OutboundEmailActivityModel activity)
        {
            Log.TraceBegin();

            // Deferred query; ActivityId.Value throws if the id has not been assigned yet, so this
            // must run after the activity row exists.
            var emailRecipients = from emailAddress in activity.Recipients
                                  select new ActivityEmailAddressData
                                  {
                                      ActivityId = activity.ActivityId.Value,
                                      EmailAddress = emailAddress,
                                      Role = "recipient"
                                  };

            // One insert per address, with no de-duplication: an address listed twice becomes two
            // rows.
            foreach (var emailRecipient in emailRecipients)
            {
                ActivityEmailDataProvider.Insert(emailRecipient);
            }

            Log.TraceEnd();
        }

        protected override OutboundEmailActivityModel ToModel(ActivityModel generalActivity, OutboundEmailActivityData data)
        {
            return data.ToModel(generalActivity);
        }

        protected override OutboundEmailActivityData ToData(OutboundEmailActivityModel model)
        {
            return model.ToData();
        }

        /// <summary>
        /// Case-insensitive, so stored roles such as "Recipient" or "RECIPIENT" also count,
        /// although inserts here write lower case.
        /// </summary>
        private static bool IsRecipient(ActivityEmailAddressData address)
        {
            return string.Equals(address.Role, "recipient", StringComparison.OrdinalIgnoreCase);
        }
    }
}
