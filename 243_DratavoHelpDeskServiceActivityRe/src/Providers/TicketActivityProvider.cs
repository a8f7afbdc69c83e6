/*
 * Serves ticket activities, keeping a single activity per ticket id. Create first looks the ticket
 * up and creates an activity only when none is stored. A unique-constraint failure from a
 * concurrent insert is handled by reading the row that won. When a stored row is found, the result
 * is rebuilt from storage, so callers receive the existing activity rather than their own object.
 * Lists returned by the base class pass through a TicketSecurity view filter keyed on each
 * activity's CreationUser, using the principal supplied at construction.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Claims;
using log4net;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Service.Activity.Database.Interface;
using Dratavo.HelpDesk.Service.Activity.RestApi.Models;
using Dratavo.HelpDesk.Service.Contracts.Activity;
using Dratavo.HelpDesk.Service.Contracts.Ticket;
using Linq = System.Linq.Expressions;

#endregion

namespace Dratavo.HelpDesk.Service.Activity.RestApi.Providers
{
    public class TicketActivityProvider : ActivityTypeProvider<TicketActivityModel, TicketActivityData>
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(TicketActivityProvider));

        /// <summary>
        /// Passes no principal on to TicketSecurity.
        /// </summary>
        public TicketActivityProvider(IActivityDataProvider activityDataProvider, ITicketActivityDataProvider ticketActivityDataProvider)
            : this(activityDataProvider, ticketActivityDataProvider, null)
        {
        }

        public TicketActivityProvider(IActivityDataProvider activityDataProvider, ITicketActivityDataProvider ticketActivityDataProvider, ClaimsPrincipal principal)
            : base(activityDataProvider, ticketActivityDataProvider)
        {
            TicketActivityDataProvider = ticketActivityDataProvider;
            TicketSecurity = new TicketSecurity(principal);
        }

        /// <summary>
        /// Kept with its ticket-specific type so GetByTicketId is available; the base class
        /// receives the same instance.
        /// </summary>
        public ITicketActivityDataProvider TicketActivityDataProvider { get; set; }

        private TicketSecurity TicketSecurity { get; set; }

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

            if (string.IsNullOrEmpty(ticketActivity.TicketId))
            {
                throw new ArgumentException("No ticket id specified", "newActivity");
            }

            // Only the first match is used.
            var ticketActivityData = TicketActivityDataProvider.GetByTicketId(ticketActivity.TicketId, true).FirstOrDefault();

            if (ticketActivityData == null)
            {
                try
                {
                    // If another request inserts an activity for the same ticket between the
                    // lookup and this insert, the insert fails with UniqueConstraintException.
                    base.CreateActivity(newActivity);

                    Log.DebugFormat("Created ticket activity with id {0} for ticket {1}", newActivity.ActivityId, ticketActivity.TicketId);
                }
                catch (UniqueConstraintException e)
                {
                    Log.WarnFormat("An activity for ticket {0} already exists. {1}", ticketActivity.TicketId, e);

                    // First throws if the conflicting row still cannot be read.
                    ticketActivityData = TicketActivityDataProvider.GetByTicketId(ticketActivity.TicketId, true).First();
                }
            }

            // Set only when a row already existed or the insert collided; a freshly created
            // activity is returned as the caller's own object.
            if (ticketActivityData != null)
            {
                newActivity = GetTicketActivityById(ticketActivityData.ActivityId);

                Log.DebugFormat("Returned {0} activity with id {1}", newActivity.ActivityType, newActivity.ActivityId);
            }

            Log.TraceEnd();

            return newActivity;
        }

        public override ActivityModel GetActivity(ActivityModel generalActivity, Operation operation)
        {
            Log.TraceBegin();

            var ticketActivity = (TicketActivityModel)base.GetActivity(generalActivity, operation);

            Log.TraceEnd();

            return ticketActivity;
        }

        public override IEnumerable<ActivityModel> GetActivities(IEnumerable<ActivityModel> generalActivities)
        {
            Log.TraceBegin();

            var securedActivities = base.GetActivities(generalActivities);
            
            // Null or empty results skip the filter and are returned unchanged.
            if (!securedActivities.IsNullOrEmpty())
            {
                var activityType = typeof(ActivityModel);
                var param = Linq.Expression.Parameter(activityType, "ticketActivity");
                // Looked up case-insensitively. If ActivityModel had no public CreationUser
                // property, Expression.Property would throw on the null PropertyInfo.
                var prop = activityType.GetProperty("CreationUser", BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                var sProp = Linq.Expression.Property(param, prop);

                // The expression pair describes ticketActivity => ticketActivity.CreationUser, so
                // the filter can test each activity's creator.
                securedActivities = TicketSecurity.ApplyViewFilter(securedActivities, param, sProp);
            }

            Log.TraceEnd();

            return securedActivities;
        }

        protected override TicketActivityModel ToModel(ActivityModel generalActivity, TicketActivityData data)
        {
            return data.ToModel(generalActivity);
        }

        protected override TicketActivityData ToData(TicketActivityModel model)
        {
            return model.ToData();
        }

        private ActivityModel GetTicketActivityById(int activityId)
        {
            Log.TraceBegin();

            // Cast to the general type-data interface to use its Get by activity id, and the
            // result cast back to ticket data.
            var ticketActivityData = (TicketActivityData)((IActivityTypeDataProvider)TicketActivityDataProvider).Get(activityId, false);
            var generalActivity = GetActivity(activityId);
            // A missing ticket row yields null rather than a model built from the general activity
            // alone.
            var activityModel = ticketActivityData != null ? ticketActivityData.ToModel(generalActivity) : null;

            Log.TraceEnd();

            return activityModel;
        }
    }
}
