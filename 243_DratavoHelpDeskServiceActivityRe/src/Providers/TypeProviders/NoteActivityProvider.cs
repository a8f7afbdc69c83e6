/*
 * Applies private-note rules on top of the generic activity provider. Reading a private note by id
 * throws for callers without access. List reads quietly drop private notes for such callers.
 * Updates never turn a private note public, and without access they reject any note update that
 * leaves it private. CanAccessPrivateNote decides access from the injected principal: a
 * SystemAdmin claim or the WorkflowService role grants it, otherwise a GroupAdmin or
 * GroupTechnician claim must list the request's group id.
 */
using System.Globalization;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using log4net;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.Security.Extensions;
using Dratavo.HelpDesk.Service.Activity.Database.Interface;
using Dratavo.HelpDesk.Service.Activity.RestApi.Models;
using Dratavo.HelpDesk.Service.Contracts.Activity;
using System;
using System.Collections.Generic;
using System.Security;

namespace Dratavo.HelpDesk.Service.Activity.RestApi.Providers.TypeProviders
{
    public class NoteActivityProvider : ActivityTypeProvider<NoteActivityModel, NoteActivityData>
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(NoteActivityProvider));

        public NoteActivityProvider(IActivityDataProvider activityDataProvider, INoteActivityDataProvider activityTypeDataProvider, IPrincipal principal) : base(activityDataProvider, activityTypeDataProvider)
        {
            // Kept as the plain IPrincipal; when null, CanAccessPrivateNote returns false, so all
            // private notes are hidden and protected.
            ClaimsPrincipal = principal;
        }

        private IPrincipal ClaimsPrincipal { get; set; }

        /// <summary>
        /// Loads straight from the type data provider onto a fresh model instead of going through
        /// the base read; a missing note returns null.
        /// </summary>
        public override ActivityModel GetActivity(int activityId)
        {
            Log.TraceBegin();
            var activityData = this.ActivityTypeDataProvider.Get(activityId, false);
            var activity = activityData != null ? ToModel(new NoteActivityModel(), (NoteActivityData)activityData) : null;
            // Public notes are returned without any access check; only private ones need it.
            if (activity != null && activity.IsPrivate && !CanAccessPrivateNote())
            {
                throw new SecurityException("Not allowed to get note by id for current user!");
            }
            Log.TraceEnd();
            return activity;
        }

        public override IEnumerable<ActivityModel> GetActivities(IEnumerable<ActivityModel> generalActivities)
        {
            Log.TraceBegin();
            
            var activities = base.GetActivities(generalActivities);

            // Access is checked once per call; non-note activities always pass, and note items are
            // cast to NoteActivityModel only as the lazy filter is enumerated.
            if (!CanAccessPrivateNote())
            {
                //Filter private notes
                activities = activities.Where(a => !a.ActivityType.Equals("note") || !((NoteActivityModel)a).IsPrivate);
            }

            Log.TraceEnd();

            // The filter is lazy, so it runs when the caller enumerates the result.
            return activities;
        }

        public override ActivityModel UpdateActivity(ActivityModel activity, bool updateCreationDate)
        {
            Log.TraceBegin();
            if (activity == null)
            {
                throw new ArgumentNullException("activity");
            }
            var canAccessPrivateNote = CanAccessPrivateNote();
            // Case-sensitive type match; other types and notes without an id go to the base update
            // without any privacy check.
            if (activity.ActivityType.Equals("note"))
            {
                //not new note
                if (activity.ActivityId.HasValue)
                {
                    var activityData = ActivityTypeDataProvider.Get(activity.ActivityId, true);
                    var dbActivity = activityData != null ? ToModel(new NoteActivityModel(), (NoteActivityData) activityData) : null;
                    
                    if (dbActivity != null && dbActivity.ActivityType.Equals("note"))
                    {
                        var updatedActivity = (NoteActivityModel)activity;
                        // Refused even for callers with access; e.g. stored private with incoming
                        // public always throws, while stored public with incoming public needs no
                        // access.
                        if (dbActivity.IsPrivate && !updatedActivity.IsPrivate)
                        {
                            throw new SecurityException("Not allowed to change note privacy!");
                        }
                        // Making a public note private, or updating a private note, requires
                        // private-note access.
                        if (!canAccessPrivateNote && updatedActivity.IsPrivate)
                        {
                            throw new SecurityException("Not allowed to change note privacy for current user!");
                        }
                    }
                }
            }
            Log.TraceEnd();
            return base.UpdateActivity(activity, updateCreationDate);
        }

        protected override NoteActivityModel ToModel(ActivityModel generalActivity, NoteActivityData data)
        {
            return data.ToModel(generalActivity);
        }

        protected override NoteActivityData ToData(NoteActivityModel model)
        {
            return model.ToData();
        }

        private bool CanAccessPrivateNote()
        {
            Log.TraceBegin();
            var result = ClaimsPrincipal != null;
            if (result)
            {
                // The cast throws InvalidCastException when the principal's identity is not a
                // ClaimsIdentity.
                var identity = (ClaimsIdentity) ClaimsPrincipal.Identity;
                //check if user is system administrator
                if (identity.HasClaim("SystemAdmin", "true") || ClaimsPrincipal.IsInRole("WorkflowService"))
                {
                    result = true;
                }
                else
                {
                    result = false;
                    //check if user is group admin / group technician
                    var groupAdminClaim = identity.Claims.FirstOrDefault(c => c.Type == "GroupAdmin");
                    var groupTechnicianClaim = identity.Claims.FirstOrDefault(c => c.Type == "GroupTechnician");
                    //get current Group Id
                    var requestGroupId = (identity.Claims.FirstOrDefault(c => c.Type == "RequestGroupId")?.Value) ?? identity.GetGroupIds().FirstOrDefault().ToString(CultureInfo.InvariantCulture);
                    
                    // Claim values are split on commas and compared exactly without trimming; e.g.
                    // GroupAdmin "3,7" with request group "7" grants access, while "3, 7" does
                    // not.
                    if ((groupAdminClaim != null) && groupAdminClaim.Value.Split(',').Any(g => g == requestGroupId))
                    {
                        result = true;
                    }

                    // Checked independently of the admin claim, so either claim listing the group
                    // is enough.
                    if ((groupTechnicianClaim != null) && groupTechnicianClaim.Value.Split(',').Any(g => g == requestGroupId))
                    {
                        result = true;
                    }
                }
            }
            Log.TraceEnd();
            return result;
        }
    }
}
