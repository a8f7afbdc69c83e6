/*
 * Routes activity reads and writes to a per-type provider chosen by the activity type string, and
 * falls back to the general provider when no key matches. Reads first fetch base activities from
 * the general provider, then re-fetch them through the type providers in one batch per type, and
 * attach child activities found by parent id. Create, update and delete run their provider calls
 * inside a TransactionScope and publish a messenger notification only after that scope has been
 * disposed. Full deletion is recursive: children are removed before their parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Transactions;
using log4net;
using Dratavo.HelpDesk.Framework.Client.Models;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.Messaging;
using Dratavo.HelpDesk.Framework.RestApi.Models;
using Dratavo.HelpDesk.Framework.Security;
using Dratavo.HelpDesk.Framework.Security.Extensions;
using Dratavo.HelpDesk.Service.Activity.RestApi.Providers.TypeProviders;
using Dratavo.HelpDesk.Service.Contracts.Activity;

namespace Dratavo.HelpDesk.Service.Activity.RestApi.Providers
{
    /// <summary>
    /// Provides activities by means of functions that will dispatch calls to the proper provider based
    /// on the activity type.
    /// </summary>
    public class DefaultActivityProvider : IActivityProvider
    {
        /// <summary>
        /// The logger.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(DefaultActivityProvider));

        /// <summary>
        /// Stores the activity type provider for the respective activity type.
        /// </summary>
        private IDictionary<string, IActivityTypeProvider> _activityTypeProviders;

        /// <summary>
        /// Initializes a new instance of the class <see cref="DefaultActivityProvider"/>.
        /// </summary>
        /// <param name="generalActivityProvider">The general activity provider.</param>
        /// <param name="activityTypeProviders">The activity type providers.</param>
        /// <param name="messenger">The messenger.</param>
        public DefaultActivityProvider(IGeneralActivityProvider generalActivityProvider, IDictionary<string, IActivityTypeProvider> activityTypeProviders, IMessenger messenger)
        {
            GeneralActivityProvider = generalActivityProvider;
            // The dictionary is stored as given; if it is null, the property getter replaces it
            // with an empty dictionary on first read.
            ActivityTypeProviders = activityTypeProviders;
            Messenger = messenger;
        }


        /// <summary>
        /// Gets or sets the general activity provider.
        /// </summary>
        /// <value>
        /// The general activity provider.
        /// </value>
        private IGeneralActivityProvider GeneralActivityProvider { get; set; }

        /// <summary>
        /// Gets or sets the activity type providers.
        /// </summary>
        /// <value>
        /// The activity type providers.
        /// </value>
        private IDictionary<string, IActivityTypeProvider> ActivityTypeProviders
        {
            get
            {
                // With an empty dictionary, every type lookup in GetActivityProvider falls back to
                // the general provider.
                return _activityTypeProviders ??
                       (_activityTypeProviders = new Dictionary<string, IActivityTypeProvider>());
            }
            set { _activityTypeProviders = value; }
        }

        /// <summary>
        /// Gets or sets the <see cref="IMessenger"/> instance for the class.
        /// </summary>
        /// <value>
        /// The messenger.
        /// </value>
        private IMessenger Messenger { get; set; }


        /// <summary>
        /// Both arguments must be non-null. A missing ActivityId selects creation, and any value
        /// selects update: for example, ActivityId null goes to CreateActivity, while ActivityId 7
        /// goes to UpdateActivity.
        /// </summary>
        public ActivityModel CreateOrUpdateActivity(ActivityModel newActivity, IIdentity identity)
        {
            if (newActivity == null)
            {
                throw new ArgumentNullException("newActivity");
            }
            if (identity == null)
            {
                throw new ArgumentNullException("identity");
            }

            if (!newActivity.ActivityId.HasValue)
            {
                return CreateActivity(newActivity, identity);
            }
            return UpdateActivity(newActivity, identity);
        }

        /// <summary>
        /// Returns typed activities with their ChildActivities attached, then applies the optional
        /// filter. A null or empty id list means all activities.
        /// </summary>
        public IEnumerable<ActivityModel> GetActivities(IEnumerable<int> activityIds, FilterCollection<ActivityModel> filter)
        {
            Log.TraceBegin();
            int[] activityIdArray = null;
            if (activityIds != null)
            {
                activityIdArray = activityIds.ToArray();
            }

            IEnumerable<ActivityModel> activityCollection = null;
            IEnumerable<ActivityModel> childActivityCollection = null;

            // In the all-activities case there is no separate child query: the filtered full set
            // also serves as the child collection, so each activity gets its children from the
            // same results.
            if (activityIdArray == null || activityIdArray.Length == 0)
            {
                activityCollection = GetTypedActivities((int[]) null);

                // Every activity returned by the typed providers must have an ActivityId here,
                // because .Value is read unconditionally.
                var allActivityIds = activityCollection.Select(activity => activity.ActivityId.Value).ToArray();

                // remove the activities whose parent activities don't exist
                activityCollection = RemoveOrphanedChildren(activityCollection, allActivityIds);

                childActivityCollection = activityCollection;
            }
            else
            {
                // Both branches run concurrently, and each writes only its own local variable. No
                // catch is used here, so any failure reaches the caller as an AggregateException.
                Parallel.Invoke(
                    () =>
                        {
                            activityCollection = GetTypedActivities(activityIdArray);
                            var parentActivityIds =
                                activityCollection.Where(activity => activity.ParentActivityId.HasValue)
                                                  .Select(activity => activity.ParentActivityId.Value)
                                                  .Distinct()
                                                  .ToArray();

                            // Parent ids are confirmed through the typed providers, and only ids
                            // that come back count as existing parents. For example, with
                            // requested ids {5, 6} where 6 has parent 2, if the typed fetch of 2
                            // returns nothing, activity 6 is dropped.
                            if (parentActivityIds.Any())
                            {
                                // Parent might be a person activity or such, so re-get typed results
                                parentActivityIds = GetTypedActivities(parentActivityIds)
                                    .Where(activity => activity.ActivityId.HasValue)
                                    .Select(activity => activity.ActivityId.Value)
                                    .ToArray();
                            }

                            // remove the activities whose parent activities don't exist
                            activityCollection = RemoveOrphanedChildren(activityCollection, parentActivityIds);
                        },
                    () =>
                        {
                            // Fetches the direct children of the requested ids, then re-fetches
                            // them through their type providers.
                            childActivityCollection = GeneralActivityProvider.GetActivitiesByParentIds(activityIdArray);

                            if (!childActivityCollection.IsNullOrEmpty())
                            {
                                childActivityCollection = GetTypedActivities(childActivityCollection);
                            }
                        });
            }

            // In the specific-ids case this can be null if the general provider returns null for
            // the parent-id query; grouping is then skipped.
            if (childActivityCollection != null)
            {
                var dictionary = GroupChildActivitiesByParent(childActivityCollection);

                // now map these child activities to the parent collection with typed results
                foreach (var activity in activityCollection)
                {
                    // An activity whose id is not a key in the grouping keeps whatever
                    // ChildActivities it already had.
                    if (dictionary.ContainsKey(activity.ActivityId.Value))
                    {
                        activity.ChildActivities = dictionary[activity.ActivityId.Value];
                    }
                }
            }

            // The filter is applied last, after children are attached, as a deferred Where. The
            // Count() in the following log enumerates it once, and the caller enumerates it again.
            if (filter != null && filter.Count > 0)
            {
                if (Log.IsDebugEnabled)
                {
                    Log.DebugFormat("Filtering Activities By: {0}", filter.ToString());
                }
                activityCollection = activityCollection.Where(filter.GetLambdaFunction());
            }
            Log.DebugFormat("Found {0} activities", activityCollection.Count());
            Log.TraceEnd();
            return activityCollection;
        }


        /// <summary>
        /// Reads with Operation.View.
        /// </summary>
        public ActivityModel GetActivity(int activityId)
        {
            return GetActivity(activityId, Operation.View);
        }

        /// <summary>
        /// Loads the activity and its direct children in parallel. Only the activity itself goes to
        /// its type provider with the given operation, which lets per-type logic distinguish
        /// operations such as View and Delete.
        /// </summary>
        public ActivityModel GetActivity(int activityId, Operation operation)
        {
            Log.TraceBegin();
            ActivityModel result = null;

            IEnumerable<ActivityModel> childActivityResults = null;

            try
            {
                Parallel.Invoke(() =>
                {
                    ActivityModel activity = GeneralActivityProvider.GetActivity(activityId);
                    if (activity !=null)
                    {
                        // The type provider is chosen from the base record's ActivityType, so the
                        // typed read can differ from the general one.
                        result = GetActivityProvider(activity.ActivityType).GetActivity(activity, operation);
                    }

                }, () =>
                {
                    childActivityResults = GeneralActivityProvider.GetActivitiesByParentId(activityId);

                    if (!childActivityResults.IsNullOrEmpty())
                    {
                        childActivityResults = GetTypedActivities(childActivityResults);
                    }
                });
            }
            catch (AggregateException aggregateException)
            {
                // Parallel.Invoke wraps branch failures in an AggregateException. The first
                // SecurityException is rethrown on its own so callers can catch it directly; any
                // other failure rethrows the aggregate unchanged.
                SecurityException securityException =
                    aggregateException.InnerExceptions.OfType<SecurityException>().FirstOrDefault();

                if (securityException != null)
                {
                    throw securityException;
                }
                else throw;
            }

            // Children are attached only when the parent was found. If the parent is missing, null
            // is returned and any loaded children are discarded.
            if (result != null)
            {
                // since getting the results from two sources we need to assign the child activities to the parent activity
                // during this request, so preserve any child activity results for assignment once things are gotten
                if (!childActivityResults.IsNullOrEmpty())
                {
                    result.ChildActivities = childActivityResults;
                }
                Log.DebugFormat("Got activity {0}: {1}", result.ActivityId, result.ActivityType);
                
            }
            Log.TraceEnd();
            return result;
        }

        /// <summary>
        /// Needs an activity with an ActivityId. It re-reads the activity with Operation.Delete to
        /// get its full set of direct children, deletes those children first, then deletes the
        /// activity itself.
        /// </summary>
        public void DeleteActivity(ActivityModel activity, IIdentity identity)
        {
            Log.TraceBegin();

            if (activity == null)
            {
                throw new ArgumentNullException("activity");
            }

            if (!activity.ActivityId.HasValue)
            {
                throw new ArgumentException("The Activity must have an ID");
            }

            // Let's get the complete activity. The param may not have brought up all child activities, etc.
            activity = GetActivity(activity.ActivityId.Value, Operation.Delete);
            // An activity that no longer exists is a silent no-op.
            if (activity == null)
            {
                Log.TraceEnd();
                return;
            }

            // First delete any child activities else they'll be orphaned.
            if (!activity.ChildActivities.IsNullOrEmpty())
            {
                // Each child is deleted depth-first, so leaves go first. For example, with A → B →
                // C, the order is C, then B, then A.
                foreach (var childActivity in activity.ChildActivities)
                {
                    DeleteActivity(childActivity, identity); // recursive
                }
            }
            // Don't include this inside the foreach because it'd give us a "failed enumeration, collection changed" error.
            DeleteSingleActivity(activity, identity);

            Log.TraceEnd();
        }

        /// <summary>
        /// Deletes one activity without touching its children. The type provider is taken from the
        /// argument's ActivityType, while the record handed to that provider is the freshly re-read
        /// one.
        /// </summary>
        public void DeleteSingleActivity(ActivityModel activity, IIdentity identity)
        {
            Log.TraceBegin();

            if (activity == null)
            {
                throw new ArgumentNullException("activity");
            }

            if (identity == null)
            {
                throw new ArgumentNullException("identity");
            }

            if (!activity.ActivityId.HasValue)
            {
                throw new ArgumentException("No activity id specified.", "activity");
            }

            ActivityModel oldActivity;
            // The read and the delete share one ambient transaction. Complete marks it to commit
            // when the scope is disposed, and an exception before Complete rolls it back.
            using (var scope = new TransactionScope())
            {
                IActivityTypeProvider activityTypeProvider = GetActivityProvider(activity.ActivityType);

                oldActivity = GetActivity(activity.ActivityId.Value, Operation.Delete);

                if (oldActivity != null)
                {
                    activityTypeProvider.DeleteActivity(oldActivity);
                }

                scope.Complete();
            }

            // A delete message is sent only if something was actually found and deleted, and only
            // after the transaction scope is closed. OldValue is built from the argument rather
            // than from the re-read record.
            if (oldActivity != null)
            {
                OperationMessageContent<ActivityModel> messageContent = new OperationMessageContent<ActivityModel>
                {
                    Operation = ResourceOperation.Delete,
                    ElementId = activity.ActivityId.ToString(),
                    ParentId = activity.ParentActivityId.ToString(),
                    ElementType = activity.ActivityType,
                    ElementSource = "activity",
                    UserId = identity.GetUserInfoId(),
                    OldValue = activity.ToInternalModel()
                };
                Log.Debug(messageContent);
                // The message name is derived from the activity type, so subscribers can listen
                // per type.
                Messenger.Publish(MessageNames.Activity.Deleted(activity.ActivityType), messageContent);
            }
            Log.TraceEnd();
        }

        /// <summary>
        /// A missing activity yields true. Otherwise the answer is the type provider's
        /// CanReparentChildActivities flag, and the read uses Operation.Delete.
        /// </summary>
        public bool CanReparentChild(int activityId)
        {
            bool result;
            ActivityModel activity = GetActivity(activityId, Operation.Delete);
            if (activity != null)
            {
                result = GetActivityProvider(activity.ActivityType).CanReparentChildActivities;
            }
            else
            {
                result = true;
            }
            return result;
        }

        public IEnumerable<string> GetSupportedActivityTypes()
        {
            // Lists only the configured keys; types that fall back to the general provider are not
            // included.
            return ActivityTypeProviders.Keys;
        }

        /// <summary>
        /// Loads all general activities and takes the first one whose type matches, ignoring case.
        /// The provider lookup then uses the given string as passed, so whether it matches a key
        /// depends on the dictionary's comparer.
        /// </summary>
        public ActivityModel GetFirstActivity(string activityType)
        {
            ActivityModel activity = GeneralActivityProvider.GetActivities().FirstOrDefault(a => string.Equals(a.ActivityType, activityType, StringComparison.OrdinalIgnoreCase));
            if (activity != null)
            {
                activity = GetActivityProvider(activityType).GetActivity(activity);
            }
            return activity;
        }

        /// <summary>
        /// Removes parent child relationships where the parent does not exist.
        /// </summary>
        /// <param name="activityCollection">The source activity collection.</param>
        /// <param name="allActivityIds">All activity ids in the models (children and parents).</param>
        /// <returns>Returns the list of activities without any child activities whose parent id is not included.</returns>
        private static IEnumerable<ActivityModel> RemoveOrphanedChildren(IEnumerable<ActivityModel> activityCollection, int[] allActivityIds)
        {
            // Keeps top-level activities and those whose parent id is in the list, then
            // materializes the result with ToList. For example, with ids [1, 2] and activities 1
            // (no parent), 3 (parent 2) and 4 (parent 9), activities 1 and 3 are kept.
            activityCollection =
                activityCollection.Where(
                    activity =>
                    !activity.ParentActivityId.HasValue || allActivityIds.Contains(activity.ParentActivityId.Value))
                                  .ToList();
            return activityCollection;
        }

        /// <summary>
        /// Groups the child activities by parent.
        /// </summary>
        /// <param name="childActivityCollection">The child activity collection.</param>
        /// <returns>Returns the child activities keyed by the parent id.</returns>
        private static Dictionary<int, List<ActivityModel>> GroupChildActivitiesByParent(IEnumerable<ActivityModel> childActivityCollection)
        {
            // Activities without a parent are skipped, and each parent id maps to the list of its
            // children.
            return
                childActivityCollection.Where(activity => activity.ParentActivityId.HasValue).GroupBy(
                    activity => activity.ParentActivityId.Value).ToDictionary(
                        group => group.Key, group => group.ToList());
        }

        /// <summary>
        /// A null array is passed straight to the general provider; GetActivities uses this to
        /// request all activities. A null or empty result is returned unchanged, without typing.
        /// </summary>
        private IEnumerable<ActivityModel> GetTypedActivities(int[] activityIdArray)
        {
            IEnumerable<ActivityModel> result = GeneralActivityProvider.GetActivities(activityIdArray);
            if (!result.IsNullOrEmpty())
            {
                result = GetTypedActivities(result);
            }
            return result;
        }

        private IEnumerable<ActivityModel> GetTypedActivities(IEnumerable<ActivityModel> activities)
        {
            // Grouping by type lets each type provider receive one batched call. Sorting afterward
            // restores id order, which the grouping does not preserve. For example, 3 (email), 1
            // (note) and 2 (email) become the groups email[3, 2] and note[1], and are returned as
            // 1, 2, 3.
            var groupedResults = activities.GroupBy(activity => activity.ActivityType);

            var typedResults = new List<ActivityModel>();

            foreach (var group in groupedResults)
            {
                var typedActivities = GetActivityProvider(@group.Key).GetActivities(@group.ToArray());

                typedResults.AddRange(typedActivities);
            }

            // order the results by activity id
            return typedResults.OrderBy(activity => activity.ActivityId).ToArray();
        }

        /// <summary>
        /// Stamps the creation date in UTC and the creating user id before the type provider
        /// creates the record inside a transaction. The create message is published after the scope
        /// closes, using the provider's returned model.
        /// </summary>
        private ActivityModel CreateActivity(ActivityModel newActivity, IIdentity identity)
        {
            Log.TraceBegin();

            OperationMessageContent<ActivityModel> messageContent;
            using (var scope = new TransactionScope())
            {
                IActivityTypeProvider activityTypeProvider = GetActivityProvider(newActivity.ActivityType);

                newActivity.CreationDate = DateTime.Now.ToUniversalTime();
                newActivity.CreationUserId = identity.GetUserInfoId();
                newActivity = activityTypeProvider.CreateActivity(newActivity);
                scope.Complete();
            }

            messageContent = new OperationMessageContent<ActivityModel>
            {
                Operation = ResourceOperation.Create,
                ElementId = newActivity.ActivityId.ToString(),
                ParentId = newActivity.ParentActivityId.ToString(),
                ElementType = newActivity.ActivityType,
                ElementSource = "activity",
                NewValue = newActivity.ToInternalModel(),
                UserId = identity.GetUserInfoId()
            };
            Messenger.Publish(MessageNames.Activity.Created(newActivity.ActivityType), messageContent);

            // For the "outboundemail" type, the created activity is re-read through GetActivity
            // with Operation.View, and that result is returned instead of the provider's object.
            if (newActivity.ActivityType == "outboundemail")
            {
                newActivity = GetActivity(newActivity.ActivityId.Value);
            }

            Log.TraceEnd();
            return newActivity;
        }

        /// <summary>
        /// Updates an activity only if it exists, has the same type and is updateable. Otherwise it
        /// returns null without publishing anything, or throws when the activity is not updateable.
        /// </summary>
        private ActivityModel UpdateActivity(ActivityModel newActivity, IIdentity identity)
        {
            Log.TraceBegin();
            IActivityTypeProvider activityTypeProvider = GetActivityProvider(newActivity.ActivityType);

            ActivityModel result = null;
            ActivityModel oldActivity = null;
            bool published = false;
            using (var scope = new TransactionScope())
            {
                // get the activity along with any child activities for all comparison checks and such
                oldActivity = GetActivity(newActivity.ActivityId.Value, Operation.Delete);

                // The type comparison is case-sensitive. A missing activity or a changed type
                // leaves result null, but the scope still completes.
                if (oldActivity != null && oldActivity.ActivityType.Equals(newActivity.ActivityType))
                {
                    // Throwing here disposes the scope without Complete, so the transaction is
                    // rolled back.
                    if (!oldActivity.IsUpdateable)
                    {
                        Log.DebugFormat(
                            "Cannot modify activity with descendent activity {0} since it is not updatable",
                            oldActivity.ActivityId.ToString());
                        throw new InvalidInputException(Properties.Resources.Error_CannotModifyAncestorActivity);
                    }

                    bool resetCreationDate = false;
                    // A default CreationDate means the caller supplied none. The date is reset
                    // when a top-level activity gains a parent or when the type provider allows
                    // it. For example, with an old parent of null, a new parent of 12 and a
                    // default date, the date becomes the current UTC time and resetCreationDate
                    // becomes true.
                    if (newActivity.CreationDate == default(DateTime))
                    {
                        if ((!oldActivity.ParentActivityId.HasValue && newActivity.ParentActivityId.HasValue) ||
                                activityTypeProvider.CanResetCreationDate(oldActivity, newActivity))
                        {
                            newActivity.CreationDate = DateTime.Now.ToUniversalTime();
                            resetCreationDate = true;
                        }
                    }
                    result = activityTypeProvider.UpdateActivity(newActivity, resetCreationDate);
                    published = true;
                }
                scope.Complete();
            }

            // The type provider builds the update message from the old and new models; the message
            // is published after the transaction scope closes.
            if (published)
            {
                var messageContent = activityTypeProvider.GetUpdateMessageContent(oldActivity, result, identity.GetUserInfoId());
                Messenger.Publish(MessageNames.Activity.Updated(oldActivity.ActivityType), messageContent);
            }

            // Uses the same "outboundemail" re-read as creation.
            if (result != null && result.ActivityType == "outboundemail")
            {
                result = GetActivity(result.ActivityId.Value);
            }
            Log.TraceEnd();
            return result;
        }

        /// <summary>
        /// Unknown types fall back to the general provider, which also serves as an
        /// IActivityTypeProvider.
        /// </summary>
        private IActivityTypeProvider GetActivityProvider(string activityType)
        {
            IActivityTypeProvider activityTypeProvider;
            if (!ActivityTypeProviders.TryGetValue(activityType, out activityTypeProvider))
            {
                activityTypeProvider = GeneralActivityProvider;
            }
            return activityTypeProvider;
        }
    }
}
