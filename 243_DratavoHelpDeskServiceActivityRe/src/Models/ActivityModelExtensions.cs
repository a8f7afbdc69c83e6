/*
 * Converts activities between the REST model (ActivityModel) and the database record
 * (ActivityData), and walks the tree of child activities a model holds. ToModel and ToData copy
 * the same five shared fields, and ToData turns a missing id into -1. The two iterators are
 * recursive and depth-first: one yields each parent before its children, the other after them.
 * ContainsDescendentActivity searches a subtree by id using the parent-first walk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.HelpDesk.Service.Activity.Database.Interface;
using Dratavo.HelpDesk.Service.Contracts.Activity;
using Dratavo.HelpDesk.Framework.Core;



namespace Dratavo.HelpDesk.Service.Activity.RestApi.Models
{
    public static class ActivityModelExtensions
    {
        public static ActivityModel ToModel(this ActivityData activity)
        {
            if (activity == null)
            {
                throw new ArgumentNullException("activity");
            }

            // ChildActivities is not filled here, so the returned model starts with no children.
            var activityModel = new ActivityModel
            {
                ActivityId = activity.ActivityId,
                ActivityType = activity.ActivityType,
                CreationUserId = activity.CreationUserId,
                CreationDate = activity.CreationDate,
                ParentActivityId = activity.ParentActivityId,
            };
            return activityModel;
        }

        public static ActivityData ToData(this ActivityModel activity)
        {
            if (activity == null)
            {
                throw new ArgumentNullException("activity");
            }
            // A null ActivityId, as on a model not yet stored, becomes -1 rather than throwing.
            var activityData = new ActivityData
            {
                ActivityId = activity.ActivityId ?? -1,
                ActivityType = activity.ActivityType,
                CreationUserId = activity.CreationUserId,
                CreationDate = activity.CreationDate,
                ParentActivityId = activity.ParentActivityId
            };
            return activityData;
        }

        /// <summary>
        /// Lazy pre-order walk that does not yield the root. For A with children B (child C) and D,
        /// it yields B, C, D. Null or empty ChildActivities yields nothing.
        /// </summary>
        public static IEnumerable<ActivityModel> RecurseChildActivities(this ActivityModel activity)
        {
            if (!activity.ChildActivities.IsNullOrEmpty())
            {
                foreach (ActivityModel childActivity in activity.ChildActivities)
                {
                    yield return childActivity;

                    foreach (ActivityModel recursedActivity in childActivity.RecurseChildActivities())
                    {
                        yield return recursedActivity;
                    }
                }
            }
        }

        /// <summary>
        /// Post-order counterpart of RecurseChildActivities. For the same tree A → B(C), D, it
        /// yields C, B, D, so every child comes before its parent.
        /// </summary>
        public static IEnumerable<ActivityModel> RecurseChildActivitiesBottomUp(this ActivityModel activity)
        {
            if (!activity.ChildActivities.IsNullOrEmpty())
            {
                foreach (ActivityModel childActivity in activity.ChildActivities)
                {
                    foreach (ActivityModel recursedActivity in childActivity.RecurseChildActivitiesBottomUp())
                    {
                        yield return recursedActivity;
                    }

                    yield return childActivity;
                }
            }
        }

        public static bool ContainsDescendentActivity(this ActivityModel activity, int descendentActivityId)
        {
            if (activity == null)
            {
                throw new ArgumentNullException("activity");
            }

            // The root's own id counts as a match. Any stops at the first hit, so the lazy walk
            // ends early and does not visit the rest of the tree.
            bool containsActivity = activity.ActivityId == descendentActivityId || RecurseChildActivities(activity).Any(a => a.ActivityId == descendentActivityId);

            return containsActivity;
        }
    }
}
