using System.Collections.Generic;
using Dratavo.HelpDesk.Framework.RestApi.Models;
using Dratavo.HelpDesk.Framework.Security;
using Dratavo.HelpDesk.Service.Contracts.Activity;

namespace Dratavo.HelpDesk.Service.Activity.RestApi.Providers
{
    /// <summary>
    /// Represents an activity type provider.
    /// </summary>
    public interface IActivityTypeProvider
    {
        /// <summary>
        /// Gets a value indicating whether this instance [can reparent child activities].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance [can reparent child activities]; otherwise, <c>false</c>.
        /// </value>
        bool CanReparentChildActivities { get; }

        /// <summary>
        /// Gets the specified activity.
        /// </summary>
        /// <param name="generalActivity">The general activity.</param>
        /// <returns></returns>
        ActivityModel GetActivity(ActivityModel generalActivity);

        /// <summary>
        /// Gets the specified general activity.
        /// </summary>
        /// <param name="generalActivity">The general activity.</param>
        /// <param name="operation">The users operation on the activity.</param>
        /// <returns></returns>
        ActivityModel GetActivity(ActivityModel generalActivity, Operation operation);

        /// <summary>
        /// Gets the available activities.
        /// </summary>
        /// <param name="generalActivities">The general activities.</param>
        /// <returns></returns>
        IEnumerable<ActivityModel> GetActivities(IEnumerable<ActivityModel> generalActivities);

        /// <summary>
        /// Creates the activity.
        /// </summary>
        /// <param name="newActivity">The new activity.</param>
        /// <returns></returns>
        ActivityModel CreateActivity(ActivityModel newActivity);


        /// <summary>
        /// Updates the activity.
        /// </summary>
        /// <param name="activity">The activity.</param>
        /// <param name="updateCreationDate">if set to <c>true</c> [update creation date].</param>
        /// <returns></returns>
        ActivityModel UpdateActivity(ActivityModel activity, bool updateCreationDate);

        /// <summary>
        /// Deletes the activity.
        /// </summary>
        /// <param name="activity">The activity.</param>
        void DeleteActivity(ActivityModel activity);

        /// <summary>
        /// Creates information about an update to an activity.
        /// </summary>
        /// <param name="oldActivity">The old activity.</param>
        /// <param name="newActivity">The new activity.</param>
        /// <param name="updateUserId">The user id for the update.</param>
        /// <returns></returns>
        OperationMessageContent<object> GetUpdateMessageContent(
            ActivityModel oldActivity, ActivityModel newActivity,
            int updateUserId);

        /// <summary>
        /// Determines whether the specified existing activity can reset its creation date.
        /// </summary>
        /// <param name="existingActivity">The existing activity.</param>
        /// <param name="newActivity">The new activity.</param>
        /// <returns>
        /// 	<c>true</c> if the specified existing activity can reset its creation date; otherwise, <c>false</c>.
        /// </returns>
        bool CanResetCreationDate(ActivityModel existingActivity, ActivityModel newActivity);
    }
}
