using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using log4net;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.RestApi.Models;
using Dratavo.HelpDesk.Framework.Security;
using Dratavo.HelpDesk.Service.Activity.Database.Interface;
using Dratavo.HelpDesk.Service.Activity.RestApi.Models;
using Dratavo.HelpDesk.Service.Contracts.Activity;

namespace Dratavo.HelpDesk.Service.Activity.RestApi.Providers.TypeProviders
{
	/// <summary>
	/// Provides actions for creating, modifying and inspecting general activities.
	/// </summary>
	public class GeneralActivityProvider : IGeneralActivityProvider, IActivityTypeProvider
	{
		#region Construction

		/// <summary>
		/// Construct a <see cref="GeneralActivityProvider"/>.
		/// </summary>
		/// <param name="activityDataProvider">
		/// The interface to the data for the activities.
		/// </param>
		public GeneralActivityProvider (IActivityDataProvider activityDataProvider)
			: this(activityDataProvider, false)
		{
		}

		/// <summary>
		/// Construct a <see cref="GeneralActivityProvider"/>.
		/// </summary>
		/// <param name="activityDataProvider">
		/// The interface to the data for the activities.
		/// </param>
		/// <param name="canReparentChildActivities">
		/// Indicates whether child activities can have their parent activity changed.
		/// </param>
		public GeneralActivityProvider (IActivityDataProvider activityDataProvider, bool canReparentChildActivities)
		{
			ActivityDataProvider = activityDataProvider;
			// Defaults to false when the single-argument constructor is used.
			CanReparentChildActivities = canReparentChildActivities;
		}

		#endregion

		#region Public methods

		/// <summary>
		/// The interface to the data for the activities.
		/// </summary>
		public IActivityDataProvider ActivityDataProvider { get; set; }

		/// <summary>
		/// Indicates whether child activities can have their parent activity changed.
		/// </summary>
		public bool CanReparentChildActivities { get; private set; }

		/// <summary>
		/// Get the activity with the specified id.  Null if not found.
		/// </summary>
		/// <param name="activityId">
		/// The id of the activity to be returned.
		/// </param>
		/// <returns>
		/// The activity object.  Null if the activity is not found.
		/// </returns>
		public virtual ActivityModel GetActivity (int activityId)
		{
			Log.TraceBegin ();

			// Get the activity
			ActivityData activityData = ActivityDataProvider.Get (activityId);
			ActivityModel activity = activityData != null ? activityData.ToModel () : null;

			Log.TraceEnd ();
			return activity;
		}

		/// <summary>
		/// Get the activity.
		/// </summary>
		/// <param name="generalActivity">
		/// The activity to be returned.
		/// </param>
		/// <returns>
		/// The activity object.  Null if the activity is not found.
		/// </returns>
		[ExcludeFromCodeCoverage]
		public virtual ActivityModel GetActivity (ActivityModel generalActivity)
		{
			// Returns the given model as it is. There is nothing extra to load for a general
			// activity.
			return generalActivity;
		}

		/// <summary>
		/// Get the activity.
		/// </summary>
		/// <param name="generalActivity">
		/// The activity to be returned.
		/// </param>
		/// <param name="operation">
		/// The operation to perform on the activity.
		/// </param>
		/// <returns>
		/// The activity object.  Null if the activity is not found.
		/// </returns>
		[ExcludeFromCodeCoverage]
		public virtual ActivityModel GetActivity (ActivityModel generalActivity, Operation operation)
		{
			// The operation is ignored here and the model is returned as it is.
			return generalActivity;
		}

		/// <summary>
		/// Get the specified activities.  If activityIds is null or empty then
		/// all activities will be returned.
		/// </summary>
		/// <param name="activityIds">
		/// Optional.
		/// The specific ids of the activities to be returned.  This may be null or
		/// empty to return all activities.
		/// </param>
		/// <returns>
		/// The activities specified.  Never null.
		/// </returns>
		public IEnumerable<ActivityModel> GetActivities (IEnumerable<int> activityIds)
		{
			Log.TraceBegin ();

			int[] activityIdArray = null;
			if (activityIds != null)
			{
				// Copied to an array once, so the sequence is enumerated only a single time for
				// both the emptiness check and the lookup.
				activityIdArray = activityIds.ToArray ();
			}

			ICollection<ActivityData> activityDataSet = null;
			// A null or empty id list means every activity, not none.
			if (activityIdArray == null || activityIdArray.Length == 0)
			{
				activityDataSet = ActivityDataProvider.GetAll ();
			}
			else
			{
				activityDataSet = ActivityDataProvider.GetSpecific (activityIdArray);
			}
			// ToList turns the records into models here, so the result never depends on the data
			// set afterwards.
			IEnumerable<ActivityModel> activities = activityDataSet.Select (data => data.ToModel ()).ToList ();

			Log.TraceEnd ();
			return activities;
		}

		/// <summary>
		/// Get the activities.
		/// </summary>
		/// <param name="generalActivities">
		/// The activities to be returned.  This should not be null.
		/// </param>
		/// <returns>
		/// The activities.  Never null.
		/// </returns>
		[ExcludeFromCodeCoverage]
		public virtual IEnumerable<ActivityModel> GetActivities (IEnumerable<ActivityModel> generalActivities)
		{
			// Returns the given sequence itself, so null comes back as null.
			return generalActivities;
		}

		/// <summary>
		/// Get the activities with the given parent activity id.
		/// </summary>
		/// <param name="parentActivityId">
		/// The id of the parent activity.
		/// </param>
		/// <returns>
		/// The activities found.  Never null.
		/// </returns>
		public IEnumerable<ActivityModel> GetActivitiesByParentId (int parentActivityId)
		{
			Log.TraceBegin ();

			var activities = ActivityDataProvider.GetByParentActivityId (parentActivityId).Select (data => data.ToModel ()).ToArray ();

			Log.TraceEnd ();
			return activities;
		}

		/// <summary>
		/// Get the activities with the given parent activity ids.
		/// </summary>
		/// <param name="parentActivityIds">
		/// The ids of the parent activities.
		/// </param>
		/// <returns>
		/// The activities found.  Never null.
		/// </returns>
		public IEnumerable<ActivityModel> GetActivitiesByParentIds (IEnumerable<int> parentActivityIds)
		{
			Log.TraceBegin ();

			if (parentActivityIds == null)
			{
				// Unlike GetActivities, an absent or empty id list is rejected rather than meaning
				// all activities.
				throw new ArgumentNullException ("parentActivityIds");
			}

			var parentActivityIdsAsArray = parentActivityIds.ToArray ();
			if (parentActivityIdsAsArray.Length == 0)
			{
				throw new ArgumentException ("No parent activity ids specified.", "parentActivityIds");
			}

			// This Select is deferred. ToModel runs each time the caller enumerates the result,
			// after TraceEnd, and each enumeration converts the records again. The other lookups
			// return a materialised list or array instead.
			var activities = ActivityDataProvider.GetByParentActivityIds (parentActivityIdsAsArray).Select (data => data.ToModel ());

			Log.TraceEnd ();
			return activities;
		}

		/// <summary>
		/// Create an activity in the given project.
		/// </summary>
		/// <param name="newActivity">
		/// The new activity.
		/// </param>
		/// <returns>
		/// The updated new activity after creation, including the new activity id.  Never null.
		/// </returns>
		public virtual ActivityModel CreateActivity (ActivityModel newActivity)
		{
			Log.TraceBegin ();

			// Check params
			if (newActivity == null)
			{
				throw new ArgumentNullException ("newActivity");
			}

			// Make the activity
			ActivityData data = newActivity.ToData ();
			ActivityDataProvider.Insert (data);
			// The id assigned by Insert is read back from the data object. The caller's model is
			// changed in place and the same instance is returned.
			newActivity.ActivityId = data.ActivityId;

			Log.TraceEnd ();
			return newActivity;
		}

		/// <summary>
		/// Update an existing activity.
		/// </summary>
		/// <param name="activity">
		/// The activity to be updated.
		/// </param>
		/// <param name="updateCreationDate">
		/// Indicates whether to apply the activity creation date given.
		/// </param>
		public virtual ActivityModel UpdateActivity (ActivityModel activity, bool updateCreationDate)
		{
			Log.TraceBegin ();

			// Check params
			if (activity == null)
			{
				throw new ArgumentNullException ("activity");
			}

			// Update the activity
			ActivityData data = activity.ToData ();
			// The flags below, together with ActivityType and ParentActivityId, are always passed
			// to Update, whatever the model holds for them.
			// The Activity table of this database has no dependency columns to leave out.
			const ActivityDataColumns IncompleteColumns = ActivityDataColumns.None;
			ActivityDataColumns columns = IncompleteColumns | ActivityDataColumns.ActivityType | ActivityDataColumns.ParentActivityId;
			if (!updateCreationDate)
			{
				// DateCreated joins the column set only when the given creation date is not to be
				// applied, so the set appears to name the columns the update leaves as stored.
				columns |= ActivityDataColumns.CreationDate;
			}
			ActivityDataProvider.Update (data, columns);

			Log.TraceEnd ();
			return activity;
		}

		/// <summary>
		/// Delete an activity.
		/// </summary>
		/// <param name="activity">
		/// The activity to be deleted.
		/// </param>
		public virtual void DeleteActivity (ActivityModel activity)
		{
			Log.TraceBegin ();

			// Check params
			if (activity == null)
			{
				throw new ArgumentNullException ("activity");
			}
			// A model that was never stored has no id. Rejecting it here keeps a null id from
			// reaching Delete.
			if (!activity.ActivityId.HasValue)
			{
				throw new ArgumentException ("No activity id specified.", "activity");
			}

			// Delete the activity
			ActivityDataProvider.Delete (activity.ActivityId);

			Log.TraceEnd ();
		}

		/// <summary>
		/// Get the message content to use in a message sent after updating the activity.
		/// </summary>
		/// <param name="oldActivity">
		/// The activity before the update.
		/// </param>
		/// <param name="newActivity">
		/// The activity after the update.
		/// </param>
		/// <param name="updateUserId">
		/// The id of the user who performed the update.
		/// </param>
		/// <returns>
		/// The message content.  Never null.
		/// </returns>
		public virtual OperationMessageContent<object> GetUpdateMessageContent (ActivityModel oldActivity, ActivityModel newActivity, int updateUserId)
		{
			if (oldActivity == null)
			{
				throw new ArgumentNullException ("oldActivity");
			}
			if (newActivity == null)
			{
				throw new ArgumentNullException ("newActivity");
			}

			// The element, parent and type come from the old activity, so the notice names the
			// parent the activity had before the update.
			return new OperationMessageContent<object>
			{
				Operation = ResourceOperation.Update,
				ElementId = oldActivity.ActivityId.ToString(),
				ParentId = oldActivity.ParentActivityId.ToString(),
				ElementType = oldActivity.ActivityType,
				ElementSource = "activity",
				OldValue = oldActivity.ToInternalModel(),
				NewValue = newActivity.ToInternalModel(),
				UserId = updateUserId
			};
		}

		/// <summary>
		/// Indicates whether the creation date of the existing activity can be updated.
		/// </summary>
		/// <param name="existingActivity">
		/// The existing activity to be updated.
		/// </param>
		/// <param name="newActivity">
		/// The new activity containing the updated values.
		/// </param>
		/// <returns>
		/// True if the creation date can be updated.
		/// </returns>
		public virtual bool CanResetCreationDate(ActivityModel existingActivity, ActivityModel newActivity)
		{
			// General activities never allow the creation date to be reset. Derived providers can
			// override this.
			return false;
		}

		#endregion

		#region Data members

		/// <summary>
		/// One static logger is shared by all instances and named after this type.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger (typeof (GeneralActivityProvider));

		#endregion
	}
}
