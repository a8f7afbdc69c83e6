using System.Collections.Generic;
using Dratavo.HelpDesk.Service.Contracts.Activity;

namespace Dratavo.HelpDesk.Service.Activity.RestApi.Providers.TypeProviders
{
    /// <summary>
    /// Represents a general activity provider.
    /// </summary>
    public interface IGeneralActivityProvider : IActivityTypeProvider
    {
        /// <summary>
        /// Gets the specified activity.
        /// </summary>
        /// <param name="activityId">The activity id.</param>
        /// <returns></returns>
        ActivityModel GetActivity(int activityId);

        /// <summary>
        /// Gets the specified activities.
        /// </summary>
        /// <param name="activityIds">The activity ids.</param>
        /// <returns></returns>
        IEnumerable<ActivityModel> GetActivities(IEnumerable<int> activityIds = null);

        /// <summary>
        /// Gets the specified activities.
        /// </summary>
        /// <param name="parentActivityId">The parent activity id.</param>
        /// <returns></returns>
        IEnumerable<ActivityModel> GetActivitiesByParentId(int parentActivityId);

        /// <summary>
        /// Gets the specified activities.
        /// </summary>
        /// <param name="parentActivityIds">The parent activity ids.</param>
        /// <returns></returns>
        IEnumerable<ActivityModel> GetActivitiesByParentIds(IEnumerable<int> parentActivityIds);
    }
}
