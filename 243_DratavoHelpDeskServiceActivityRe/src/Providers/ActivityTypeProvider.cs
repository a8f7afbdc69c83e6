using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.Security;
using Dratavo.HelpDesk.Service.Activity.Database.Interface;
using Dratavo.HelpDesk.Service.Activity.RestApi.Providers.TypeProviders;
using Dratavo.HelpDesk.Service.Contracts.Activity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Transactions;
using log4net;

namespace Dratavo.HelpDesk.Service.Activity.RestApi.Providers
{

    /// <summary>
    /// Base activity type activity provider.
    /// </summary>
    /// <typeparam name="TModel">The type of the activity model to handle.</typeparam>
    public class ActivityTypeProvider<TModel, TData> : GeneralActivityProvider
        where TModel : ActivityModel, new()
        where TData : IActivityTypeData, new()
    {
        /// <summary>
        /// One logger is created per closed generic type.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(ActivityTypeProvider<TModel, TData>));

        /// <summary>
        /// Set only through the constructor. If it is null, ToData and ToModel throw unless a
        /// derived class overrides them.
        /// </summary>
        private Func<TModel, TData> _toData;
        private Func<ActivityModel, TData, TModel> _toModel;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="activityDataProvider">The general activity data provider to use.</param>
        /// <param name="activityTypeDataProvider">The activity type specific data provider to use.</param>
        public ActivityTypeProvider(IActivityDataProvider activityDataProvider, IActivityTypeDataProvider activityTypeDataProvider)
            : this(activityDataProvider, activityTypeDataProvider, null, null)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="activityDataProvider">The general activity data provider to use.</param>
        /// <param name="activityTypeDataProvider">The activity type specific data provider to use.</param>
        /// <param name="toData">The function to convert from model to activity type data.</param>
        /// <param name="toModel">The function to convert from general activity data (<see cref="ActivityModel"/>) and the activity type data
        /// into a specific activity model.</param>
        public ActivityTypeProvider(IActivityDataProvider activityDataProvider, IActivityTypeDataProvider activityTypeDataProvider, Func<TModel, TData> toData, Func<ActivityModel, TData, TModel> toModel)
            : base(activityDataProvider)
        {
            ActivityTypeDataProvider = activityTypeDataProvider;
            _toData = toData;
            _toModel = toModel;
        }

        /// <summary>
        /// Gets or sets the activity type specific data provider to use.
        /// </summary>
        public IActivityTypeDataProvider ActivityTypeDataProvider { get; set; }

        /// <summary>
        /// Gets a specific activity by ID.
        /// </summary>
        /// <param name="generalActivity">The requested generic activity.</param>
        /// <returns>The specific requested activity.</returns>
        public override ActivityModel GetActivity(ActivityModel generalActivity)
        {
            // A view read does not ask for an editable load.
            return GetActivity(generalActivity, Operation.View);
        }

        /// <summary>
        /// Gets a specific activity by ID.
        /// </summary>
        /// <param name="generalActivity">The requested generic activity.</param>
        /// <param name="operation">The requested type of activity operation - view, edit or delete.</param>
        /// <returns>The specific requested activity.</returns>
        public override ActivityModel GetActivity(ActivityModel generalActivity, Operation operation)
        {
            Log.TraceBegin();

            if (generalActivity == null)
            {
                throw new ArgumentNullException("generalActivity");
            }

            // get type specific data
            TModel activity = null;

            // The second argument is true only for Edit, so delete and view reads load the row the
            // same way.
            IActivityTypeData data = ActivityTypeDataProvider.Get(generalActivity.ActivityId, operation == Operation.Edit);
            
            // return null if not found
            if (data != null)
            {
                // convert to model object
                activity = ToModel(generalActivity, (TData)data);
                // IsUpdateable reflects only the type rule in CanUpdate. It does not consider the
                // provider's CanUpdate flag.
                activity.IsUpdateable = CanUpdate(activity);
            }
            
            Log.TraceEnd();

            return activity;
        }

        /// <summary>
        /// Gets specific activities by IDs.
        /// </summary>
        /// <param name="generalActivities">The requested generic activities.</param>
        /// <returns>The requested activities.</returns>
        public override IEnumerable<ActivityModel> GetActivities(IEnumerable<ActivityModel> generalActivities)
        {
            Log.TraceBegin();

            if (generalActivities == null)
            {
                throw new ArgumentNullException("generalActivities");
            }

            // Activities without an ID are silently dropped. If none are left, an exception is
            // thrown instead of returning an empty list.
            var array = generalActivities.Where(activity => activity.ActivityId.HasValue).ToArray();
            if (array.Length == 0)
            {
                throw new ArgumentException("No activities specified.", "generalActivities");
            }
            var activityIdArray = array.Select(activity => activity.ActivityId.Value).ToArray();

            var activityTypeDataList = ActivityTypeDataProvider.GetSpecific(activityIdArray);

            // get a list of activities
            var activityList = array.Join(activityTypeDataList,
                                    activity => activity.ActivityId.Value,
                                    data => data.ActivityId,
                                    (activity, data) =>
                                    {
                                        var model = ToModel(activity, (TData)data);
                                        model.IsUpdateable = CanUpdate(model);
                                        return model;
                                    }).ToList();

            Log.TraceEnd();

            return activityList;
        }

        /// <summary>
        /// Creates a new activity.
        /// </summary>
        /// <param name="newActivity">The new activity.</param>
        /// <returns>The newly-created activity.</returns>
        public override ActivityModel CreateActivity(ActivityModel newActivity)
        {
            Log.TraceBegin();

            if (newActivity == null)
            {
                throw new ArgumentNullException("newActivity");
            }

            TModel newConcreteActivity = newActivity as TModel;
            if (newConcreteActivity == null)
            {
                throw new ArgumentException("Activity type is not supported by this provider", "newActivity");
            }

            // General row, type row and related data commit together. Base.CreateActivity must run
            // first, so that newActivity has the ID that ToData reads.
            using (var scope = new TransactionScope())
            {
                // insert general activity
                base.CreateActivity(newActivity);

                // insert type data
                var typeData = ToData(newConcreteActivity);
                ActivityTypeDataProvider.Insert(typeData);

                // insert related data of the derived class
                InsertRelatedData(newConcreteActivity);

                scope.Complete();
            }

            Log.TraceEnd();

            return newActivity;
        }

        /// <summary>
        /// Updates an existing activity.
        /// </summary>
        /// <param name="activity">The activity to update.</param>
        /// <param name="updateCreationDate">A flag indicating whether the creation date/time should be updated or not.</param>
        /// <returns>The updated activity.</returns>
        public override ActivityModel UpdateActivity(ActivityModel activity, bool updateCreationDate)
        {
            Log.TraceBegin();

            if (activity == null)
            {
                throw new ArgumentNullException("activity");
            }

            TModel updatedConcreteActivity = activity as TModel;
            if (updatedConcreteActivity == null)
            {
                throw new ArgumentException("Activity type is not supported by this provider", "activity");
            }

            using (var scope = new TransactionScope())
            {
                // Assumes the activity has an ID. A null ID throws InvalidOperationException here.
                TModel existingActivity = GetActivity(activity.ActivityId.Value) as TModel;

                // The type data is updated only when both the provider and the existing activity
                // allow it. The general activity below is always updated.
                if (ActivityTypeDataProvider.CanUpdate && CanUpdate(existingActivity))
                {
                    var typeData = ToData(updatedConcreteActivity);
                    ActivityTypeDataProvider.Update(typeData);
                    UpdateRelatedData(updatedConcreteActivity);
                }

                // Runs even when the type update was skipped, so general fields can still change
                // on non-updateable activities.
                base.UpdateActivity(activity, updateCreationDate);

                scope.Complete();
            }

            Log.TraceEnd();

            return activity;
        }

        /// <summary>
        /// Deletes an existing activity.
        /// </summary>
        /// <param name="activity">The activity to delete.</param>
        public override void DeleteActivity(ActivityModel activity)
        {
            Log.TraceBegin();

            if (activity == null)
            {
                throw new ArgumentNullException("activity");
            }

            if (!activity.ActivityId.HasValue)
            {
                throw new ArgumentException("No activity id specified.", "activity");
            }

            TModel concreteActivity = activity as TModel;
            if (concreteActivity == null)
            {
                throw new ArgumentException("Activity type is not supported by this provider", "activity");
            }

            // Fails fast before opening a transaction. The same check is repeated inside the
            // scope.
            if (!ActivityTypeDataProvider.CanDelete)
            {
                throw new NotSupportedException("Activity type does not support deletion");
            }

            using (var scope = new TransactionScope())
            {
                // When CanDelete rejects the activity, nothing is deleted and no error is raised.
                // The caller cannot tell this apart from a successful delete.
                if (ActivityTypeDataProvider.CanDelete && CanDelete(concreteActivity))
                {
                    // Related data goes first, then the type row, then the general row. This
                    // removes dependent rows before the rows they reference.
                    DeleteRelatedData(concreteActivity);

                    // delete type data
                    ActivityTypeDataProvider.Delete(activity.ActivityId);

                    // delete general activity
                    base.DeleteActivity(activity);
                }

                scope.Complete();
            }

            Log.TraceEnd();
        }

        public override bool CanResetCreationDate(ActivityModel existingActivity, ActivityModel newActivity)
        {
            if (existingActivity == null)
            {
                throw new ArgumentNullException("existingActivity");
            }

            if (newActivity == null)
            {
                throw new ArgumentNullException("newActivity");
            }

            // The casts throw InvalidCastException if ToInternalModel does not produce a TModel.
            return CanResetCreationDate((TModel)existingActivity.ToInternalModel(), (TModel)newActivity.ToInternalModel());
        }

        protected virtual bool CanResetCreationDate(TModel existingActivity, TModel newActivity)
        {
            // By default the creation date is never reset. Derived types can opt in.
            return false;
        }

        protected virtual void InsertRelatedData(TModel activity)
        {
        }

        /// <summary>
        /// Determine if an activity is editable or not - for derived activity types to override.
        /// </summary>
        /// <param name="activity">The activity to check.</param>
        /// <returns>True if the activity is editable, false otherwise.</returns>
        protected virtual bool CanUpdate(TModel activity)
        {
            // The result is used both for IsUpdateable on reads and to decide whether the type
            // data is written on update.
            return true;
        }

        /// <summary>
        /// Determine if an activity is deletable or not - for derived activity types to override.
        /// </summary>
        /// <param name="activity">The activity to check.</param>
        /// <returns>True if the activity is deletable, false otherwise.</returns>
        protected virtual bool CanDelete(TModel activity)
        {
            return true;
        }

        protected virtual void UpdateRelatedData(TModel activity)
        {
        }

        protected virtual void DeleteRelatedData(TModel activity)
        {
        }

        /// <summary>
        /// Derived classes either pass the conversion functions to the constructor or override this
        /// method.
        /// </summary>
        protected virtual TModel ToModel(ActivityModel generalActivity, TData data)
        {
            if (_toModel != null)
            {
                return _toModel(generalActivity, data);
            }

            throw new InvalidOperationException("ToModel is not defined");
        }

        protected virtual TData ToData(TModel model)
        {
            if (_toData != null)
            {
                return _toData(model);
            }

            throw new InvalidOperationException("ToData is not defined");
        }
    }
}
