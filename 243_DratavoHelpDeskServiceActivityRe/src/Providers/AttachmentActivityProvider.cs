/*
 * Validates and stores attachment activities through the generic ActivityTypeProvider base, using
 * AttachmentActivityModel and AttachmentActivityData. Before creating one, it looks for other
 * attachment activities with the same FileId. If there are any, it climbs the parent chain of the
 * first match through the remote activity service to its root, and it allows the new activity only
 * when its parent lies under that root. After a delete, it publishes a delete message only when no
 * attachment activity with that FileId is found. The service calls block on their tasks, and the
 * token from Identity must be applied before them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using log4net;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.Messaging;
using Dratavo.HelpDesk.Framework.RestApi.Models;
using Dratavo.HelpDesk.Framework.Security.Clients;
using Dratavo.HelpDesk.Framework.Security.Extensions;
using Dratavo.HelpDesk.Service.Activity.Database.Interface;
using Unity;
using Unity.Injection;
using Dratavo.HelpDesk.Service.Activity.RestApi.Models;
using Dratavo.HelpDesk.Service.Activity.RestApi.Properties;
using Dratavo.HelpDesk.Service.Contracts.Activity;
using System.Security.Claims;

namespace Dratavo.HelpDesk.Service.Activity.RestApi.Providers
{
    public class AttachmentActivityProvider : ActivityTypeProvider<AttachmentActivityModel,AttachmentActivityData>
    {
        /// <summary>
        /// The base receives the attachment data provider as its type-specific store, and this
        /// class keeps the same instance for its FileId lookups.
        /// </summary>
        public AttachmentActivityProvider(
            IActivityDataProvider activityDataProvider,
            IAttachmentActivityDataProvider attachmentActivityDataProvider,
            IMessenger messenger,
            IActivityService activityService,
            ClaimsIdentity identity,
            ITokenGenerator tokenGenerator
            )
            : base(activityDataProvider, attachmentActivityDataProvider)
        {
            Messenger = messenger;
            AttachmentActivityDataProvider = attachmentActivityDataProvider;
            ActivityService = activityService;
            TokenGenerator = tokenGenerator;
            Identity = identity;
        }
        public IMessenger Messenger { get; set; }
        public IAttachmentActivityDataProvider AttachmentActivityDataProvider { get; set; }
        public IActivityService ActivityService { get; set; }
        public ITokenGenerator TokenGenerator { get; set; }
        public ClaimsIdentity Identity { get; set; }
        private static readonly ILog Log = LogManager.GetLogger(typeof(AttachmentActivityProvider));

        public override ActivityModel CreateActivity(ActivityModel newActivity)
        {
            Log.TraceBegin();
            if (newActivity == null)
            {
                throw new ArgumentNullException("newActivity");
            }
            var attachmentActivityModel = newActivity as AttachmentActivityModel;
            if (attachmentActivityModel == null)
            {
                throw new ArgumentException("Activity type is not supported by this provider", "newActivity");
            }

            if (String.IsNullOrWhiteSpace(attachmentActivityModel.FileId))
            {
                throw new InvalidInputException(Properties.Resources.Error_InvalidAttachmentActivity);
            }
            
            // These are existing attachment activities that share the FileId. An empty result
            // skips the ancestry check, and the activity is created as it is.
            ICollection<int> attachmentActivityIds = AttachmentActivityDataProvider.FindByFileId(attachmentActivityModel.FileId);

            if (attachmentActivityIds.Any())
            {
                Log.Debug("Found existing attachment with same file Id");
                // A shared file is allowed only inside one activity tree, and the tree can't be
                // checked without a parent to locate.
                if (!attachmentActivityModel.ParentActivityId.HasValue)
                {
                    throw new ArgumentException("Activity with same fileId found, but new activity's ParentId not specified");
                }
                // The remote activity service needs a help desk token built from the caller's
                // identity before any GetActivity call.
                string token = TokenGenerator.GenerateHelpDeskToken(Identity);
                ActivityService.Connection.ApplyToken(token);

                var foundActivityIds = new List<int>();
                // Only the first matching id is followed, and .Result blocks until the service
                // answers. If that activity has no parent, it is itself the root and the loop
                // below doesn't run.
                var currentAttachmentActivity = ActivityService.GetActivity(attachmentActivityIds.FirstOrDefault()).Result;

                // Walks up to the root. Example: match A has parent B, and B has parent A. The
                // loop records A and moves to B, then records B and moves to A. A is already
                // recorded, so it throws instead of looping forever.
                while (currentAttachmentActivity.ParentActivityId.HasValue)
                {
                    foundActivityIds.Add(currentAttachmentActivity.ActivityId.Value);
                    currentAttachmentActivity = ActivityService.GetActivity(currentAttachmentActivity.ParentActivityId.Value).Result;
                    if (foundActivityIds.Any(activityid => activityid == currentAttachmentActivity.ActivityId))
                    {
                        throw new ArgumentException("Circular reference detected in AttachmentActivityProvder!");
                    }
                }
                Log.Debug("Found root activity");
                // The new activity's parent must be somewhere under the root found above;
                // otherwise the same file would be shared by unrelated activity trees.
                if (!currentAttachmentActivity.ContainsDescendentActivity(attachmentActivityModel.ParentActivityId.Value))
                {
                    throw new ArgumentException("New attachment activity and existing attachment activity do not have the same ancestor");
                }
                Log.Debug("New attachment activity and existing attachment activity have the same ancestor");
            }
            Log.TraceEnd();
            return base.CreateActivity(newActivity);
        }

        /// <summary>
        /// Does not wait for the publish, as in the other provider; a failed publish is logged.
        /// </summary>
        public override void DeleteActivity(ActivityModel activity)
        {
            // The record is deleted first, and the FileId lookup below runs after that.
            base.DeleteActivity(activity);
            string fileId = string.Empty;

            // Only an exact AttachmentActivityModel with a parent goes on. Subtypes and root
            // activities return after the plain delete without any message.
            if (activity.GetType() == typeof(AttachmentActivityModel) && activity.ParentActivityId != null)
                fileId = ((AttachmentActivityModel)activity).FileId;
            else
                return;

            ICollection<int> attachmentActivityIds = AttachmentActivityDataProvider.FindByFileId(fileId);
            // The delete message goes out only when the lookup finds no attachment activity left
            // for this FileId.
            if (!attachmentActivityIds.Any())
            {
                var messageContent = new OperationMessageContent<ActivityModel>
                {
                    Operation = ResourceOperation.Delete,
                    ElementId = activity.ActivityId.ToString(),
                    ParentId = activity.ParentActivityId.ToString(),
                    ElementType = activity.ActivityType,
                    ElementSource = "activity",
                    UserId = Identity.GetUserInfoId(),
                    OldValue = activity.ToInternalModel()
                };
                // The publish isn't awaited. The continuation runs only on a fault and logs it, so
                // a failed publish never fails the delete.
                Messenger.Publish(MessageNames.Action.Delete(activity.ActivityType), messageContent)
                    .ContinueWith(t => Log.Error("Publishing the delete message failed.", t.Exception), TaskContinuationOptions.OnlyOnFaulted);
            }
        }

        #region override

        /// <summary>
        /// These are conversion hooks the base provider calls to turn stored attachment data plus
        /// the general activity into the typed model and back. ToData rejects a null model.
        /// </summary>
        protected override AttachmentActivityModel ToModel(ActivityModel generalActivity, AttachmentActivityData data)
        {
            return data.ToModel(generalActivity);
        }

        protected override AttachmentActivityData ToData(AttachmentActivityModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }
            return model.ToData();
        }
        #endregion
    }
}
