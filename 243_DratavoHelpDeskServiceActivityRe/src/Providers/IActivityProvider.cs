using System.Collections.Generic;
using System.Security.Principal;
using Dratavo.HelpDesk.Framework.Client.Models;
using Dratavo.HelpDesk.Framework.Security;
using Dratavo.HelpDesk.Service.Contracts.Activity;

namespace Dratavo.HelpDesk.Service.Activity.RestApi.Providers
{
    /// <summary>
    /// Represents a base activity provider.
    /// </summary>
    public interface IActivityProvider
    {
        /// <summary>
        /// Create or updates the activity.
        /// </summary>
        /// <param name="newActivity">The new activity.</param>
        /// <param name="identity">The identity.</param>
        /// <returns></returns>
        ActivityModel CreateOrUpdateActivity(ActivityModel newActivity, IIdentity identity);

        /// <summary>
        /// Gets all available activities.
        /// </summary>
        /// <param name="activityIds">The activity ids.</param>
        /// <param name="filter">The filter.</param>
        /// <returns></returns>
        IEnumerable<ActivityModel> GetActivities(IEnumerable<int> activityIds,
            FilterCollection<ActivityModel> filter);

        /// <summary>
        /// Gets the specified activity.
        /// </summary>
        /// <param name="activityId">The activity id.</param>
        /// <returns></returns>
        ActivityModel GetActivity(int activityId);

        /// <summary>
        /// Gets the specified activity.
        /// </summary>
        /// <param name="activityId">The activity id.</param>
        /// <param name="operation">The users operation on the activity.</param>
        /// <returns></returns>
        ActivityModel GetActivity(int activityId, Operation operation);

        /// <summary>
        /// Deletes the activity.
        /// </summary>
        /// <param name="activity">The activity.</param>
        /// <param name="identity">The identity.</param>
        void DeleteActivity(ActivityModel activity, IIdentity identity);

        /// <summary>
        /// Determines whether the specified activity can be reparented.
        /// </summary>
        /// <param name="activityId">The activity id.</param>
        /// <returns>
        /// 	<c>true</c> if the specified activity can be reparented; otherwise, <c>false</c>.
        /// </returns>
        bool CanReparentChild(int activityId);

        /// <summary>
        /// Gets the supported activity types.
        /// </summary>
        /// <returns></returns>
        IEnumerable<string> GetSupportedActivityTypes();

        /// <summary>
        /// Gets the first activity of particular activity type.
        /// </summary>
        /// <param name="activityType">Type of the activity.</param>
        /// <returns></returns>
        ActivityModel GetFirstActivity(string activityType);
    }
}
