/*
 * Creates and reads ticket activities, keeping one activity per ticket id. CreateActivity first
 * looks up the ticket's existing activity, calls the base class to create one only when none is
 * found, and recovers from a unique-constraint clash by reloading the row that won. When a stored
 * activity exists, it is returned in place of the caller's model. Reads go through the base class,
 * and the type-specific conversions come from TicketActivityModelExtensions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Service.Activity.Database.Interface;
using Dratavo.HelpDesk.Service.Activity.RestApi.Models;
using Dratavo.HelpDesk.Service.Contracts.Activity;
using log4net;
using Dratavo.HelpDesk.Framework.Security;

namespace Dratavo.HelpDesk.Service.Activity.RestApi.Providers.TypeProviders
{
    /// <summary>
    /// Supplies the ticket conversions to the generic base and adds the one-per-ticket rule to
    /// creation.
    /// </summary>
    public class TicketActivityProvider : ActivityTypeProvider<TicketActivityModel, TicketActivityData>
    {
        #region Fields

        private static readonly ILog Log = LogManager.GetLogger(typeof(TicketActivityProvider));

        #endregion

        /// <summary>
        /// The same ticket data provider goes to the base class and is also kept in the property
        /// for this class's own lookups.
        /// </summary>
        public TicketActivityProvider(IActivityDataProvider activityDataProvider, ITicketActivityDataProvider ticketActivityDataProvider)
            : base(activityDataProvider, ticketActivityDataProvider)
        {
            TicketActivityDataProvider = ticketActivityDataProvider;
        }

        #region Properties

        /// <summary>
        /// Settable, but replacing it changes only this class's lookups, not the instance already
        /// passed to the base.
        /// </summary>
        public ITicketActivityDataProvider TicketActivityDataProvider { get; set; }

        #endregion
        #region Methods

        public override ActivityModel CreateActivity(ActivityModel newActivity)
        {
            Log.TraceBegin();
            if (newActivity == null)
            {
                throw new ArgumentNullException("newActivity");
            }
            var ticketActivity = newActivity as TicketActivityModel;
            if (ticketActivity == null)
            {
                throw new ArgumentException("Activity type is not supported by this provider", "newActivity");
            }
            // A null or empty ticket id is rejected before any database lookup.
            if (string.IsNullOrEmpty(ticketActivity.TicketId))
            {
                throw new ArgumentException("No ticket id specified", "newActivity");
            }

            // A hit here means the ticket already has an activity, so no new row is created.
            TicketActivityData activityData = TicketActivityDataProvider.GetByTicketId(ticketActivity.TicketId, true).FirstOrDefault();

            if (activityData == null)
            {
                try
                {
                    // The return value of the base call is ignored. The log line that follows
                    // reads ActivityId from newActivity itself.
                    base.CreateActivity(newActivity);
                    Log.DebugFormat("Created ticket activity with id {0} for ticket {1}", newActivity.ActivityId,
                        ticketActivity.TicketId);
                }
                catch (UniqueConstraintException e)
                {
                    Log.WarnFormat("An activity for ticket {0} already exists. {1}", ticketActivity.TicketId, e);
                    // Reached when another create for the same ticket succeeded first. First
                    // throws InvalidOperationException if that row is still not returned.
                    activityData = TicketActivityDataProvider.GetByTicketId(ticketActivity.TicketId, true).First();
                }
            }

            // True when an activity already existed or a clash was caught. After a fresh create it
            // is false, and the caller's model is returned.
            if (activityData != null)
            {
                // Prefers a full reload by id. If that finds no ticket record, it builds the model
                // from the record already read plus the general activity.
                newActivity = GetTicketActivityById(activityData.ActivityId)
                    ?? activityData.ToModel(GetActivity(activityData.ActivityId));
                Log.DebugFormat("Returned {0} activity with id {1}", newActivity.ActivityType, newActivity.ActivityId);
            }

            Log.TraceEnd();
            return newActivity;
        }

        public override ActivityModel GetActivity(ActivityModel generalActivity, Operation operation)
        {
            Log.TraceBegin();
            // A null result passes through the cast. A model of another type throws
            // InvalidCastException.
            var activity = (TicketActivityModel)base.GetActivity(generalActivity, operation);
            Log.TraceEnd();
            return activity;
        }

        public override IEnumerable<ActivityModel> GetActivities(IEnumerable<ActivityModel> generalActivities)
        {
            Log.TraceBegin();
            var activities = base.GetActivities(generalActivities);
            Log.TraceEnd();
            return activities;
        }

        protected override TicketActivityModel ToModel(ActivityModel generalActivity, TicketActivityData data)
        {
            return data.ToModel(generalActivity);
        }

        protected override TicketActivityData ToData(TicketActivityModel model)
        {
            return model.ToData();
        }

        #endregion

        /// <summary>
        /// Reads the ticket record by id and the general activity, and returns null when no ticket
        /// record exists. The general activity is fetched even in that case.
        /// </summary>
        private ActivityModel GetTicketActivityById(int activityId)
        {
            Log.TraceBegin();
            TicketActivityData activityData = (TicketActivityData)TicketActivityDataProvider.Get(activityId, false);
            ActivityModel generalActivity = GetActivity(activityId);
            TicketActivityModel activityModel = activityData == null ? null : activityData.ToModel(generalActivity);
            Log.TraceEnd();
            return activityModel;
        }
    }
}
