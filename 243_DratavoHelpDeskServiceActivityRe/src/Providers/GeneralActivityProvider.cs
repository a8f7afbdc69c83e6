using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.RestApi.Models;
using Dratavo.HelpDesk.Service.Activity.Database.Interface;
using Dratavo.HelpDesk.Service.Activity.RestApi.Models;
using Dratavo.HelpDesk.Service.Contracts.Activity;

namespace Dratavo.HelpDesk.Service.Activity.RestApi.Providers
{
    /// <summary>
    /// Provides methods for obtaining general information about an activity.
    /// </summary>
    public class GeneralActivityProvider : IGeneralActivityProvider, IActivityTypeProvider
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GeneralActivityProvider"/> class.
        /// </summary>
        /// <param name="activityDataProvider">An instance of the database provider.</param>
        public GeneralActivityProvider(IActivityDataProvider activityDataProvider) : this(activityDataProvider, false) {}
        /// <summary>
        /// Initializes a new instance of the <see cref="GeneralActivityProvider"/> class.
        /// </summary>
        /// <param name="activityDataProvider">An instance of the database provider.</param>
        /// <param name="canReparentChildActivities">A value indicating whether child activities can be reparented.</param>
        public GeneralActivityProvider(IActivityDataProvider activityDataProvider, bool canReparentChildActivities) {
            ActivityDataProvider = activityDataProvider;
            // This value can only be set through a constructor. The single-argument constructor
            // passes false, so reparenting is off unless requested.
            CanReparentChildActivities = canReparentChildActivities;
        }
        /// <summary>
        /// Gets or sets the <see cref="IActivityDataProvider"/> used for calls into the database.
        /// </summary>
        /// <value>
        /// The <see cref="IActivityDataProvider"/>.
        /// </value>
        public IActivityDataProvider ActivityDataProvider { get; set; }
        /// <summary>
        /// Gets a value indicating if this provider's model allows reparenting of child activities.
        /// </summary>
        /// <value>
        /// <c>true</c> if the provider can reparent child activities; otherwise, <c>false</c>.
        /// </value>
        public bool CanReparentChildActivities { get; private set; }
        /// <summary>
        /// Gets an activity model by its id.
        /// </summary>
        /// <param name="activityId">The id of the activity to be returned.</param>
        /// <returns>An activity model, or <c>null</c> if the activity was not found.</returns>
        public virtual ActivityModel GetActivity(int activityId)
        {
            Log.TraceBegin();
            var activityData = ActivityDataProvider.Get(activityId);
            // A null result from the data provider is passed through as null rather than throwing,
            // which is how "not found" reaches the caller.
            var activity = activityData?.ToModel();
            Log.TraceEnd();
            return activity;
        }
        /// <summary>
        /// Gets an activity model from a derived type of <see cref="ActivityModel"/> to be used in substituting child activities.
        /// </summary>
        /// <remarks>
        /// In order to foster extensibility via derived activity models and the RestFactory,
        /// providers of child activities should override this method to handle their additional
        /// properties, such as retrieval of an additional data provider and substitute the result.
        /// </remarks>
        /// <param name="generalActivity">A general activity model to substitute.</param>
        /// <returns>
        /// A derived activity model based on the general activity model.
        /// </returns>
        [ExcludeFromCodeCoverage]
        public virtual ActivityModel GetActivity(ActivityModel generalActivity)
        {
            // The base implementation returns the same instance unchanged. Derived providers
            // replace it with their own model type.
            return generalActivity;
        }
        /// <summary>
        /// Gets an activity model from a derived type of <see cref="ActivityModel"/> to be used in substituting child activities.
        /// </summary>
        /// <remarks>
        /// In order to foster extensibility via derived activity models and the RestFactory,
        /// providers of child activities should override this method to handle their additional
        /// properties, such as retrieval of an additional data provider and substitute the result.
        /// </remarks>
        /// <param name="generalActivity">A general activity model to substitute.</param>
        /// <param name="operation">An enum denoting the type of request pipeline the derived model is participating in.</param>
        /// <returns>
        /// A derived activity model based on the general activity model.
        /// </returns>
        [ExcludeFromCodeCoverage]
        public virtual ActivityModel GetActivity(ActivityModel generalActivity, Framework.Security.Operation operation)
        {
            // The operation is not used here. Overrides can use it to decide how much of the
            // derived model to load for the request pipeline.
            return generalActivity;
        }
        /// <summary>
        /// Gets an enumerable collection of activities based on the specified activity ids.
        /// </summary>
        /// <remarks>
        /// If no activity ids are provided (null), all activities will be returned.
        /// </remarks>
        /// <param name="activityIds">[optional] The ids of activities to return.</param>
        /// <returns>An enumerable collection of activity models.</returns>
        public IEnumerable<ActivityModel> GetActivities(IEnumerable<int> activityIds)
        {
            Log.TraceBegin();
            // The ids are materialized once, so the sequence is enumerated a single time for both
            // the emptiness check and the query.
            var activityIdArray = activityIds?.ToArray();

            // An empty id list is treated like null and returns every activity, not an empty
            // result. A caller whose filter list comes out empty gets all activities back.
            var getAll = activityIdArray == null || activityIdArray.Length == 0;
            var activityData = getAll
                ? ActivityDataProvider.GetAll()
                : ActivityDataProvider.GetSpecific(activityIdArray);

            // ToList runs the conversion before TraceEnd, so the models are built inside the
            // traced span and enumerating the result again does not convert again.
            var activities = activityData.Select(data => data.ToModel()).ToList();
            Log.TraceEnd();
            return activities;
        }
        /// <summary>
        /// Gets an enumerable collection of activities based on the specified activity ids, derived from a type of <see cref="ActivityModel"/>
        /// to be used in substituting child activities.
        /// </summary>
        /// <remarks>
        /// In order to foster extensibility via derived activity models and the RestFactory,
        /// providers of child activities should override this method to handle their additional
        /// properties, such as retrieval of an additional data provider and substitute the results.
        /// </remarks>
        /// <param name="generalActivities">Enumerable collection of activities to substitute.</param>
        /// <returns>An enumerable collection of activity models.</returns>
        [ExcludeFromCodeCoverage]
        public virtual IEnumerable<ActivityModel> GetActivities(IEnumerable<ActivityModel> generalActivities)
        {
            // The base implementation returns the same sequence unchanged. Derived providers
            // substitute their own models.
            return generalActivities;
        }
        /// <summary>
        /// Gets a collection of activities associated with a parent activity.
        /// </summary>
        /// <param name="parentActivityId">The id of the parent activity.</param>
        /// <returns>An enumerable collection of activity models associated with a parent activity.</returns>
        public IEnumerable<ActivityModel> GetActivitiesByParentId(int parentActivityId)
        {
            Log.TraceBegin();
            var activityData = ActivityDataProvider.GetByParentActivityId(parentActivityId);
            // ToArray builds the models before TraceEnd, so the data is read inside the traced
            // span.
            var activity = activityData.Select(data => data.ToModel()).ToArray();
            Log.TraceEnd();
            return activity;
        }
        /// <summary>
        /// Gets a collection of activities associated with the specified parent activities.
        /// </summary>
        /// <param name="parentActivityIds">The ids of the parent activities.</param>
        /// <returns>An enumerable collection of activity models associated with parent activities.</returns>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="parentActivityIds"/> is null.</exception>
        public IEnumerable<ActivityModel> GetActivitiesByParentIds(IEnumerable<int> parentActivityIds)
        {
            Log.TraceBegin();
            if (parentActivityIds == null)
            {
                throw new ArgumentNullException(nameof(parentActivityIds));
            }

            var parentIdArray = parentActivityIds.ToArray();
            // Unlike GetActivities, an empty list is rejected here rather than widened to all
            // activities.
            if (parentIdArray.Length == 0)
            {
                throw new ArgumentException("No parent activity ids specified.", nameof(parentActivityIds));
            }

            var activityData = ActivityDataProvider.GetByParentActivityIds(parentIdArray);
            var activities = activityData.Select(data => data.ToModel());
            Log.TraceEnd();
            return activities;
        }
        /// <summary>
        /// Creates an activity.
        /// </summary>
        /// <remarks>
        /// In order to foster extensibility via derived activity models and the RestFactory,
        /// providers of child activities should make the return of this method's base call their return value.
        /// </remarks>
        /// <param name="newActivity">The activity to be created.</param>
        /// <returns>The activity's model.</returns>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="newActivity"/> is null.</exception>
        public virtual ActivityModel CreateActivity(ActivityModel newActivity)
        {
            Log.TraceBegin();
            if (newActivity == null)
            {
                throw new ArgumentNullException(nameof(newActivity));
            }

            var activityData = newActivity.ToData();

            ActivityDataProvider.Insert(activityData);
            // The generated id is read back from the data object after Insert and copied onto the
            // caller's model. The same instance is returned, so the caller sees the id on the
            // object it passed in.
            newActivity.ActivityId = activityData.ActivityId;
            Log.TraceEnd();
            return newActivity;
        }
        /// <summary>
        /// Updates an activity.
        /// </summary>
        /// <remarks>
        /// In order to foster extensibility via derived activity models and the RestFactory,
        /// providers of child activities should make the return of this method's base call their return value.
        /// </remarks>
        /// <param name="activity">The activity to be updated.</param>
        /// <param name="updateCreationDate">If updates to the <paramref name="activity"/> parameter's <see cref="ActivityModelCommonProperties.CreationDate"/> should be completed in DataProvider Update calls.
        /// This should only be false for specific update calls such as job archival or desktop integration auto linking assistance.</param>
        /// <returns>The activity's model.</returns>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="activity"/> is null.</exception>
        public virtual ActivityModel UpdateActivity(ActivityModel activity, bool updateCreationDate)
        {
            Log.TraceBegin();
            if (activity == null)
            {
                throw new ArgumentNullException(nameof(activity));
            }

            var activityData = activity.ToData();

            // LastModificationDate is always in the set, whatever updateCreationDate is.
            var activityDataColumns = ActivityDataColumns.LoadedNullableColumns | ActivityDataColumns.LastModificationDate;

            // When updateCreationDate is false, CreationDate is added to the column flags passed
            // to Update. When it is true, the set is only the loaded nullable columns plus
            // LastModificationDate. How Update reads this set decides what happens to the stored
            // creation date, so keep this branch in step with that method.
            if (!updateCreationDate)
            {
                activityDataColumns |= ActivityDataColumns.CreationDate;
            }

            ActivityDataProvider.Update(activityData, activityDataColumns);

            Log.TraceEnd();
            return activity;
        }
        /// <summary>
        /// Deletes an activity.
        /// </summary>
        /// <param name="activity">The activity to be deleted.</param>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="activity"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentException">Thrown when <paramref name="activity"/> does not provide an <see cref="ActivityModel.ActivityId"/>.</exception>
        public virtual void DeleteActivity(ActivityModel activity)
        {
            Log.TraceBegin();
            if (activity == null)
            {
                throw new ArgumentNullException(nameof(activity));
            }

            // An activity without an id names no stored row, so the delete is refused here instead
            // of passing a null id to the data provider.
            if (activity.ActivityId == null)
            {
                throw new ArgumentException("No activity id specified.", nameof(activity));
            }

            ActivityDataProvider.Delete(activity.ActivityId);
            Log.TraceEnd();
        }
        /// <summary>
        /// Enriches the specified derived <see cref="ActivityModel"/> with update information
        /// and then gets the derived model as content for an <see cref="OperationMessage"/>.
        /// </summary>
        /// <remarks>Type must be serializable to be used in messaging.</remarks>
        /// <param name="oldActivity">The activity as it currently is.</param>
        /// <param name="newActivity">The activity as it will be after the update.</param>
        /// <param name="updateUser">The user performing the update.</param>
        /// <returns>The message content.</returns>
        public virtual OperationMessageContent<object> GetUpdateMessageContent(ActivityModel oldActivity, ActivityModel newActivity, string updateUser) {
            if (oldActivity == null) {
                throw new ArgumentNullException(nameof(oldActivity));
            }
            if (newActivity == null) {
                throw new ArgumentNullException(nameof(newActivity));
            }

            // ElementId, ParentId and ElementType are taken from the old state. The notice
            // therefore identifies the element as it was before the update, even if the new model
            // carries another parent or type. Both states are converted with ToInternalModel for
            // the message.
            var content = new OperationMessageContent<object>() {
                Operation = ResourceOperation.Edit,
                ElementId = oldActivity.ActivityId.ToString(),
                ParentId = oldActivity.ParentActivityId.ToString(),
                ElementType = oldActivity.ActivityType,
                OldValue = oldActivity.ToInternalModel(),
                NewValue = newActivity.ToInternalModel(),
                UserName = updateUser
            };

            return content;
        }
        /// <summary>
        /// Represents the logger used by this provider.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(GeneralActivityProvider));
    }
}
