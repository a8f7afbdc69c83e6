using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.ModelBinding;
using log4net;
using Dratavo.HelpDesk.Framework.Client.Connection;
using Dratavo.HelpDesk.Framework.Client.Models;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.RestApi.Controllers;
using Dratavo.HelpDesk.Framework.RestApi.ModelBinders;
using Dratavo.HelpDesk.Framework.RestApi.Security;
using Dratavo.HelpDesk.Framework.Security;
using Dratavo.HelpDesk.Service.Activity.RestApi.Models;
using Dratavo.HelpDesk.Service.Activity.RestApi.Properties;
using Dratavo.HelpDesk.Service.Activity.RestApi.Providers;
using Dratavo.HelpDesk.Service.Contracts.Activity;

namespace Dratavo.HelpDesk.Service.Activity.RestApi.Controllers
{
    /// <summary>
    ///   API controller providing web access to the activity service methods.
    /// </summary>
    [RoutePrefix("")]
    [ClaimAuthorize("Service", "Activity")]
    [FilterProperties(SupportDerivedProperties = true)]
    [LicenseAuthorize]
    public class ActivityController : BasicController, IActivityService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof (ActivityController));

        /// <summary>
        ///   Initializes a new instance of the <see cref="ActivityController"/> class.
        /// </summary>
        /// <param name="activityProvider">The activity provider.</param>
        [ExcludeFromCodeCoverage]
        public ActivityController(IActivityProvider activityProvider)
        {
            Log.TraceBegin();

            ActivityProvider = activityProvider;

            Log.TraceEnd();
        }

        /// <summary>
        /// Gets or sets the activity provider.
        /// </summary>
        /// <value>
        /// The activity provider.
        /// </value>
        private IActivityProvider ActivityProvider { get; set; }

        /// <summary>
        ///   Get the list of existing activities.
        /// </summary>
        /// <param name="activityIds">The activity ids.</param>
        /// <param name="filter">The filters.</param>
        /// <returns></returns>
        [HttpGet, Route]
        public Task<IEnumerable<ActivityModel>> GetActivities([ModelBinder(typeof (CsvModelBinder))] IEnumerable<int> activityIds = null,
            [ModelBinder(typeof (FilterModelBinder<ActivityModel>))] FilterCollection<ActivityModel> filter = null)
        {
            Log.TraceBegin();

            // The else branch also runs when debug logging is off or a list of ids was given, so
            // the "all activities" message can appear when ids were supplied. Log.Debug itself
            // still respects the log level.
            if (Log.IsDebugEnabled && activityIds != null)
            {
                Log.DebugFormat("Getting activities: {0}", string.Join(", ", activityIds));
            }
            else
            {
                Log.Debug("Getting all acvtivities");
            }

            var activities = ActivityProvider.GetActivities(activityIds, filter);

            Log.TraceEnd();
            return Task.FromResult(activities);
        }

        /// <summary>
        /// Get the activity identified by the given id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        [HttpGet, Route("{id}")]
        public Task<ActivityModel> GetActivity(int id)
        {
            Log.TraceBegin();
            Log.DebugFormat("Getting details of activity {0} to return", id);

            var activity = ActivityProvider.GetActivity(id);

            Log.TraceEnd();
            return Task.FromResult(activity);
        }

        /// <summary>
        /// Get the list of child activities for the activity identified by the given id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="filter">The filters.</param>
        /// <param name="recurseChildren">If <c>True</c> then recurse down through the list of child activities.</param>
        /// <returns></returns>
        /// <exception cref="HttpResponseException">HttpStatusCode.NotFound</exception>
        [Route("{id}/activities")]
        [HttpGet]
        public Task<IEnumerable<ActivityModel>> GetChildActivities(int id,
            [ModelBinder(typeof (FilterModelBinder<ActivityModel>))] FilterCollection<ActivityModel> filter = null,
            bool recurseChildren = false)
        {
            Log.TraceBegin();
            Log.DebugFormat("Getting child activities of activity {0}", id);

            // Ensure activity exists within context
            var contextActivity = ActivityProvider.GetActivity(id);
            if (contextActivity == null)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            // A null ChildActivities is treated as no children, so the ordering below returns an
            // empty list instead of throwing.
            var childActivities = contextActivity.ChildActivities ?? new List<ActivityModel>();

            // Get all child activities
            if (recurseChildren)
            {
                foreach (var childActivity in childActivities)
                {
                    // Recursion goes through the public action, so each level costs one
                    // GetActivity call and one more blocking wait on .Result. ActivityId is read
                    // with .Value, so a child without an id throws InvalidOperationException.
                    childActivity.ChildActivities = GetChildActivities(childActivity.ActivityId.Value, null, recurseChildren).Result;
                }
            }

            if (filter != null && filter.Count > 0)
            {
                // The filter is applied only to this level. Children attached during recursion
                // were fetched with a null filter, so they stay unfiltered.
                childActivities = childActivities.Where(filter.GetLambdaFunction());
            }

            // ToList materializes the filtered, creation-ordered sequence once, so it is not
            // re-evaluated when enumerated again.
            childActivities = childActivities.OrderBy(childActivity => childActivity.CreationDate).ToList();

            Log.TraceEnd();
            return Task.FromResult(childActivities);
        }

        /// <summary>
        /// Gets the child activity identified by the given activity id for the activity.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="activityId">The activity id.</param>
        /// <returns></returns>
        /// <exception cref="HttpResponseException">HttpStatusCode.NotFound</exception>
        [Route("{id}/activities/{activityId}")]
        [HttpGet]
        public Task<ActivityModel> GetChildActivity(int id, int activityId)
        {
            Log.TraceBegin();
            Log.Debug("Getting child activity");

            // Ensure the child activity is within the users context
            var activity = ActivityProvider.GetActivity(activityId, Operation.Read);
            // Operation.Read lets the provider hide activities the user cannot read, and those are
            // reported as NotFound.
            if (activity != null)
            {
                CheckActivityIsDescendent(id, activityId);

                // Attached any child activities
                activity.ChildActivities = GetChildActivities(activityId, null, recurseChildren: true).Result;
            }
            else
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            Log.TraceEnd();
            return Task.FromResult(activity);
        }

        /// <summary>
        /// Creates a new child activity based upon the given activity model.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="newActivity">The activity model.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">newActivity</exception>
        /// <exception cref="System.Web.Http.HttpResponseException">
        /// HttpStatusCode.NotFound
        /// or
        /// HttpStatusCode.UnprocessableEntity
        /// </exception>
        [Route("{id}/activities")]
        [HttpPost]
        public Task<ActivityModel> CreateChildActivity(int id, ActivityModel newActivity)
        {
            Log.TraceBegin();
            Log.Debug("Creating child activity");

            // Check input values
            if (newActivity == null)
            {
                throw new ArgumentNullException("newActivity");
            }

            // Check activity exists
            var parentActivity = ActivityProvider.GetActivity(id);
            if (parentActivity == null)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            // Get child activities for parent, since they will be needed when checking that the child activity can be moved elsewhere
            parentActivity.ChildActivities = GetChildActivities(id, null, true).Result;

            // Check for correct parentage of any existing activity
            if (newActivity.ActivityId.HasValue)
            {
                var existingActivity = ActivityProvider.GetActivity(newActivity.ActivityId.Value, Operation.Read);
                if (existingActivity != null)
                {
                    // Only attempt to reparent the existing activity if it has a parent activity
                    if (existingActivity.ParentActivityId.HasValue)
                    {
                        // Existing activity needs moving?
                        if (!parentActivity.ContainsDescendentActivity(newActivity.ActivityId.Value))
                        {
                            // The permission is asked of the existing activity's current parent,
                            // not of the activity being moved or of the new parent.
                            if (!ActivityProvider.CanReparentChild(existingActivity.ParentActivityId.Value))
                            {
                                throw new HttpResponseException(new HttpResponseMessage
                                {
                                    StatusCode = (HttpStatusCode)422, // UnprocessableEntity, not named in .NET Framework
                                    Content = new StringContent(Resources.Error_CannotReparentActivity)
                                });
                            }
                        }
                    }
                }
            }

            // Ensure the child activity we are about to set as the activity's parent is within the context of
            // the activity
            if (newActivity.ParentActivityId.HasValue &&
                parentActivity.ContainsDescendentActivity(newActivity.ParentActivityId.Value))
            {
                // When the requested parent is the route activity itself, no descendant check is
                // needed. A deeper descendant must exist in the tree and have an updatable chain.
                if (id != newActivity.ParentActivityId.Value)
                {
                    CheckActivityIsDescendent(id, newActivity.ParentActivityId.Value, checkDescendentIsUpdatable: true);
                }
            }
            else
            {
                // A parent that is missing, or outside this activity's subtree, is replaced by the
                // route activity, so a new child can never be attached outside the subtree named
                // in the route.
                newActivity.ParentActivityId = id;
            }

            // Proceed to create the activity
            var activity = ActivityProvider.CreateOrUpdateActivity(newActivity, User.Identity);

            Log.TraceEnd();
            return Task.FromResult(activity);
        }

        /// <summary>
        /// Update the child activity.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="activityId">The activity id.</param>
        /// <param name="updatedActivity">The updated activity.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">updatedActivity</exception>
        /// <exception cref="System.Web.Http.HttpResponseException">HttpStatusCode.NotFound</exception>
        [Route("{id}/activities/{activityId}")]
        [HttpPut]
        public Task<ActivityModel> UpdateChildActivity(int id, int activityId, ActivityModel updatedActivity)
        {
            Log.TraceBegin();
            Log.Debug("Updating child activity");

            // Check input values
            if (updatedActivity == null)
            {
                throw new ArgumentNullException("updatedActivity");
            }

            ActivityModel oldActivity;
            Task<ActivityModel> result;

            // Ensure the child activity is within the users context
            if ((oldActivity = ActivityProvider.GetActivity(activityId, Operation.Read)) != null)
            {
                // Ensure that the child's old parent activity matches the new given parent
                if (oldActivity.ParentActivityId != id)
                {
                    // Ensure the child activity we are about to set as the activity's parent is within the context of
                    // the activity
                    CheckActivityIsDescendent(id, activityId, checkDescendentIsUpdatable: true);
                }

                // Use the activity details worked out above
                updatedActivity.ActivityId = oldActivity.ActivityId;
                updatedActivity.ParentActivityId = oldActivity.ParentActivityId;

                // This calls the public CreateActivity action directly, so it also throws
                // BadRequest when the provider returns null.
                result = CreateActivity(updatedActivity);
            }
            else
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            Log.TraceEnd();
            return result;
        }

        /// <summary>
        /// Deletes the child activity.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="activityId">The activity id.</param>
        /// <returns></returns>
        [Route("{id}/activities/{activityId}")]
        [HttpDelete]
        public Task DeleteChildActivity(int id, int activityId)
        {
            Log.TraceBegin();
            Log.DebugFormat("Deleting activity {0}", activityId);

            // Ensure the child activity is within the users context
            var activity = ActivityProvider.GetActivity(activityId, Operation.Delete);
            if (activity != null)
            {
                // Same shortcut as on update. A direct child skips the tree walk, and a deeper one
                // must sit under an updatable chain.
                if (activity.ParentActivityId != id)
                {
                    CheckActivityIsDescendent(id, activityId, checkDescendentIsUpdatable: true);
                }

                ActivityProvider.DeleteActivity(activity, User.Identity);
            }
            else
            {
                // A missing activity, or one not visible for delete, is only logged. The request
                // still succeeds, which keeps delete idempotent for callers.
                Log.WarnFormat("Activity {0} does not exist.", activityId);
            }

            Log.TraceEnd();
            return Task.FromResult(0);
        }

        /// <summary>
        /// Uploads the attachment.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="activityId">The activity id.</param>
        /// <returns></returns>
        [Obsolete("See HelpDesk.Service.Activity.RestApi.Middleware.AttachmentsServiceAdapter")]
        [Route("{id}/activities/{activityId}/attachments/upload")]
        [HttpPost]
        public AttachmentActivityModel UploadAttachment(int id, int activityId)
        {
            // Attachment uploads are served elsewhere. This action only keeps the route and
            // contract member, and always throws.
            throw new NotImplementedException("See HelpDesk.Service.Activity.RestApi.Middleware.AttachmentsServiceAdapter");
        }

        /// <summary>
        /// Insert a new activity.
        /// </summary>
        /// <param name="activityModel">The activity model.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">activityModel</exception>
        /// <exception cref="System.Web.Http.HttpResponseException">
        /// Generic Error returned by HttpStatusCode.BadRequest with
        /// <see cref="Resources.Error_ActivityNotFound" /> localized message
        /// </exception>
        [Route]
        [HttpPost]
        public Task<ActivityModel> CreateActivity(ActivityModel activityModel)
        {
            Log.TraceBegin();
            Log.Debug("Creating or updating activity");

            if (activityModel == null)
            {
                throw new ArgumentNullException("activityModel");
            }

            // Process the request
            var activity = ActivityProvider.CreateOrUpdateActivity(activityModel, User.Identity);
            // A null result from the provider is reported as BadRequest with the not-found
            // message, not as NotFound.
            if (activity == null)
            {
                Log.Error("Requested activity not found");
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.BadRequest)
                {
                    Content = new StringContent(Resources.Error_ActivityNotFound),
                });
            }

            Log.TraceEnd();
            return Task.FromResult(activity);
        }

        /// <summary>
        /// Update an existing activity.
        /// </summary>
        /// <param name="id">The id of the existing activity to update.</param>
        /// <param name="activityModel">The activity model.</param>
        /// <returns></returns>
        /// <exception cref="System.Web.Http.HttpResponseException">HttpStatusCode.BadRequest</exception>
        [Route("{id}")]
        [HttpPut]
        public Task<ActivityModel> UpdateActivity(int id, ActivityModel activityModel)
        {
            // The route id must equal the body's ActivityId. A body without an id is rejected, so
            // this route can never create a new activity.
            if (activityModel == null || !activityModel.ActivityId.HasValue ||
                id != activityModel.ActivityId.Value)
            {
                throw new HttpResponseException(HttpStatusCode.BadRequest);
            }

            return CreateActivity(activityModel);
        }

        /// <summary>
        /// Deletes the activity.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns></returns>
        [Route("{id}")]
        [HttpDelete]
        public Task DeleteActivity(int id)
        {
            Log.TraceBegin();
            Log.DebugFormat("Deleting activity {0}", id);

            // Ensure the child activity is within the users context
            var activity = ActivityProvider.GetActivity(id, Operation.Delete);
            if (activity != null)
            {
                ActivityProvider.DeleteActivity(activity, User.Identity);
            }
            else
            {
                Log.WarnFormat("Activity {0} does not exist.", id);
            }

            Log.TraceEnd();
            return Task.FromResult(0);
        }

        /// <summary>
        /// Gets the supported activity types.
        /// </summary>
        /// <returns></returns>
        [Route("activityTypes")]
        [HttpGet]
        public Task<IEnumerable<string>> GetSupportedActivityTypes()
        {
            return Task.FromResult(ActivityProvider.GetSupportedActivityTypes());
        }

        /// <summary>
        /// Gets the activity identified by the standalone RC identifier.
        /// </summary>
        /// <returns></returns>
        [Route("standalonerc")]
        [HttpGet]
        [ExcludeFromCodeCoverage]
        public Task<ActivityModel> GetStandaloneRCActivity()
        {
            // The argument is passed to the provider as an activity type name, and the provider
            // returns the first activity of that type.
            return Task.FromResult(ActivityProvider.GetFirstActivity("standalonerc"));
        }

        /// <summary>
        /// Checks that a given child activity is within the context of the parent activity.
        /// </summary>
        /// <param name="parentActivityId"></param>
        /// <param name="activityId">The activity id.</param>
        /// <param name="checkDescendentIsUpdatable">if set to <c>true</c> [check descendent is updatable].</param>
        /// <exception cref="HttpResponseException">HttpStatusCode.NotFound</exception>
        private void CheckActivityIsDescendent(int parentActivityId, int activityId, bool checkDescendentIsUpdatable = false)
        {
            // Check the parent activity
            var parentActivity = new ActivityModel
            {
                ActivityId = parentActivityId,
                ChildActivities = GetChildActivities(parentActivityId, null, recurseChildren: true).Result
            };

            // Recurse the list of descendents from the bottom up (slightly more efficient for finding
            // activities near the bottom of the tree) and see if they all have parent activities that
            // are also updatable
            var containsActivity = false;
            // Tracks the next node up the chain whose updatability must be checked, starting at
            // the target activity itself. Because the walk is bottom up, a child is visited before
            // its parent, so following ParentActivityId from each match climbs the chain toward
            // parentActivityId. When checkDescendentIsUpdatable is false it stays null and no
            // updatability check ever matches.
            int? updatableAncestorActivityId = checkDescendentIsUpdatable ? activityId : null;
            foreach (var childActivity in parentActivity.RecurseChildActivitiesBottomUp())
            {
                // Check to see if the child activity we wish to operate on is in context
                if (childActivity.ActivityId == activityId)
                {
                    containsActivity = true;
                    // Without the updatability check, finding the target is enough. With it, the
                    // loop keeps going so the ancestors above the target are still visited and
                    // checked.
                    if (!checkDescendentIsUpdatable)
                    {
                        break;
                    }
                }

                // Check to see if all ancestor activities are updatable
                if (updatableAncestorActivityId == childActivity.ActivityId && !childActivity.IsUpdateable)
                {
                    Log.DebugFormat("Cannot modify ancestor activity {0} with descendent activity {1} since it is not updatable",
                        parentActivityId, childActivity.ActivityId.ToString());
                    throw new InvalidInputException(Resources.Error_CannotModifyAncestorActivity);
                }
                // Get the next descendent activity we should check for updatability
                // (all descendents should be updatable exempting the last one)
                if (updatableAncestorActivityId == childActivity.ActivityId)
                {
                    // Moves the check one level up. For a chain 10 > 20 > 30 with target 30, the
                    // checks run on 30, then 20. When 20's parent (10) is reached, 10 is the root
                    // model built above and is not among its own descendants, so the root itself
                    // is never checked.
                    updatableAncestorActivityId = childActivity.ParentActivityId;
                }
            }

            // The NotFound here covers both a missing activity and one that exists under a
            // different parent, so callers get the same response for either case.
            if (!containsActivity)
            {
                // If a descendent activity does not exist and they don't exist somewhere else then treat them as non-existent
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }
        }
    }
}
