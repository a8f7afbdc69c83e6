/*
 * Handles privacy requests on activity records: moving one user's activity records onto another
 * user, and purging every activity under a ticket. ReplaceUser rewrites creator and recipient IDs
 * on activity and email-address rows inside one transaction scope. PurgeTicket finds the ticket's
 * activity, walks its descendants children-first through BottomUpTraversalOfActivities, and
 * PurgeActivity deletes each activity's type-specific rows before its general activity row.
 * Attachment activities also have their stored file deleted through the attachment service. That
 * call uses a token built from the claims identity captured at construction.
 */
using Dratavo.HelpDesk.Framework.Client.Models;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.RestApi.Providers;
using Dratavo.HelpDesk.Framework.Security.Clients;
using Dratavo.HelpDesk.Service.Activity.Database.Interface;
using Dratavo.HelpDesk.Service.Activity.RestApi.Properties;
using Dratavo.HelpDesk.Service.Contracts.Attachment;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Transactions;
using log4net;

namespace Dratavo.HelpDesk.Service.Activity.RestApi.Providers
{
    public class ActivityPrivacyProvider : IBasicPrivacyProvider
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ActivityPrivacyProvider));

        public ActivityPrivacyProvider(IActivityDataProvider activityDataProvider,
            IActivityEmailAddressDataProvider activityEmailAddressDataProvider, ITicketActivityDataProvider ticketActivityDataProvider, IAttachmentActivityDataProvider attachmentActivityDataProvider, IRemoteControlActivityDataProvider remoteControlActivityDataProvider,
            IDeviceCaptureActivityDataProvider deviceCaptureActivityDataProvider, INoteActivityDataProvider noteActivityDataProvider, IOutboundEmailActivityDataProvider outboundEmailActivityDataProvider,
            IInboundEmailActivityDataProvider inboundEmailActivityDataProvider, IAttachmentService attachmentService,
            ITokenGenerator tokenGenerator, IPrincipal principal)
        {
            ActivityDataProvider = activityDataProvider;
            ActivityEmailAddressDataProvider = activityEmailAddressDataProvider;
            TicketActivityDataProvider = ticketActivityDataProvider;
            AttachmentActivityDataProvider = attachmentActivityDataProvider;
            RemoteControlActivityDataProvider = remoteControlActivityDataProvider;
            DeviceCaptureActivityDataProvider = deviceCaptureActivityDataProvider;
            NoteActivityDataProvider = noteActivityDataProvider;
            OutboundEmailActivityDataProvider = outboundEmailActivityDataProvider;
            InboundEmailActivityDataProvider = inboundEmailActivityDataProvider;
            AttachmentService = attachmentService;
            TokenGenerator = tokenGenerator;

            // Identity stays null when no principal is supplied, and the attachment purge then
            // passes that null identity to the token generator.
            if (principal != null)
            {
                Identity = principal.Identity as ClaimsIdentity;
            }
        }

        public IActivityDataProvider ActivityDataProvider { get; set; }

        public IActivityEmailAddressDataProvider ActivityEmailAddressDataProvider { get; set; }
        public ITicketActivityDataProvider TicketActivityDataProvider { get; set; }
        public IAttachmentActivityDataProvider AttachmentActivityDataProvider { get; set; }
        public IRemoteControlActivityDataProvider RemoteControlActivityDataProvider { get; set; }
        public IDeviceCaptureActivityDataProvider DeviceCaptureActivityDataProvider { get; set; }
        public INoteActivityDataProvider NoteActivityDataProvider { get; set; }
        public IOutboundEmailActivityDataProvider OutboundEmailActivityDataProvider { get; set; }
        public IInboundEmailActivityDataProvider InboundEmailActivityDataProvider { get; set; }
        public IAttachmentService AttachmentService { get; set; }
        public ITokenGenerator TokenGenerator { get; set; }
        public ClaimsIdentity Identity { get; set; }

        public Task<ResultModel> ReplaceUser(int fromUserId, int toUserId)
        {
            Log.TraceBegin();

            var reasons = new List<string>();
            var result = new ResultModel
            {
                Success = true,
                Reasons = reasons
            };

            // Equal IDs still return Success true; only a reason is added.
            if (fromUserId == toUserId)
            {
                Log.Info("Nothing to do: from and to user IDs are the same.");
                reasons.Add("Activity Privacy: Nothing to do, from and to user IDs are the same.");
            }
            else
            {
                // Both lookups run before the scope opens. The loaded rows are changed in place
                // and written back through Update.
                var deletedActivitydata = ActivityDataProvider.GetByCreationUserId(fromUserId);
                var deletedActivityEmailAddressdata = ActivityEmailAddressDataProvider.GetByRecipientId(fromUserId);

                // When neither query returns rows, nothing is written and Success stays true with
                // an explanatory reason. For example, a user with 3 activities and 0 recipient
                // rows gets only the activity update below.
                if (deletedActivitydata.Count > 0 || deletedActivityEmailAddressdata.Count > 0)
                {
                    // Nothing is awaited here, so a scope without async flow is enough. Both
                    // updates commit together, or both roll back if Complete is not reached before
                    // dispose.
                    using (var scope = new TransactionScope())
                    {

                        if (deletedActivitydata.Any())
                        {
                            foreach (var data in deletedActivitydata)
                            {
                                data.CreationUserId = toUserId;
                            }
                            ActivityDataProvider.Update(deletedActivitydata);
                        }

                        if (deletedActivityEmailAddressdata.Any())
                        {
                            foreach (var data in deletedActivityEmailAddressdata)
                            {
                                data.RecipientId = toUserId;
                            }
                            ActivityEmailAddressDataProvider.Update(deletedActivityEmailAddressdata);
                        }

                        scope.Complete();
                    }
                }
                else
                {
                    reasons.Add("Activity Privacy: No DB record found so no operation is done.");
                }
            }

            Log.TraceEnd();

            // The work is synchronous; the result is only wrapped in a completed task to fit the
            // interface.
            return Task.FromResult(result);
        }

        public async Task<ResultModel> PurgeTicket(string ticketId)
        {
            Log.TraceBegin();
            Log.InfoFormat("Purging Ticket Activities for {0}", ticketId);

            var reasons = new List<string>();
            var result = new ResultModel
            {
                Success = true,
                Reasons = reasons
            };

            // Async flow must be enabled because PurgeActivity is awaited inside the scope.
            // Without it, the ambient transaction would not follow the continuations.
            using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                // SingleOrDefault throws if more than one ticket activity matches the ticket ID.
                var ticketActivity = TicketActivityDataProvider.GetByTicketId(ticketId, true).SingleOrDefault();
                if (ticketActivity != null)
                {
                    var activityData = ActivityDataProvider.Get(ticketActivity.ActivityId);
                    // Children are purged before their parents, so no parent row is deleted while
                    // it still has descendants.
                    foreach (var activity in BottomUpTraversalOfActivities(activityData))
                    {
                        await PurgeActivity(activity);
                    }
                }
                else
                {
                    // A missing ticket activity is reported as a reason, not as a failure, and
                    // Success stays true.
                    reasons.Add(Resources.ActivityPrivacyProvider_NoActivityFound_Message);
                }

                scope.Complete();
            }

            Log.TraceEnd();

            // Success is never set to false here. Any exception leaves the scope uncompleted, so
            // the database deletes roll back.
            return result;
        }

        /// <summary>
        /// A recursive, lazy depth-first post-order walk. For root A with children B and C, where B
        /// has child D, it yields D, B, C, A. Child queries run only as enumeration proceeds, and
        /// TraceEnd is logged only after the last item is consumed.
        /// </summary>
        public IEnumerable<ActivityData> BottomUpTraversalOfActivities(ActivityData activityData)
        {
            Log.TraceBegin();

            var childActivities = ActivityDataProvider.GetByParentActivityId(activityData.ActivityId);

            // A null child list is treated the same as an empty one, so leaf activities yield only
            // themselves.
            if (!childActivities.IsNullOrEmpty())
            {
                foreach (var childActivity in childActivities)
                {
                    foreach (var descendantActivity in BottomUpTraversalOfActivities(childActivity))
                    {
                        yield return descendantActivity;
                    }
                }
            }

            yield return activityData;

            Log.TraceEnd();
        }

        public async Task PurgeActivity(ActivityData activity)
        {
            Log.TraceBegin();

            if (activity == null)
            {
                throw new ArgumentNullException("activity");
            }

            // Dispatch uses lowercase type strings. An unknown type throws NotSupportedException,
            // which stops PurgeTicket and rolls back its scope.
            switch (activity.ActivityType)
            {
                case "attachment":
                    // The cast assumes this provider returns AttachmentActivityData for attachment
                    // activities; any other type throws here.
                    var attachmentActivity = (AttachmentActivityData)AttachmentActivityDataProvider.Get(activity.ActivityId, true);
                    // The token carries an extra claim, Service=Attachment, and is applied to the
                    // service connection before the remote delete.
                    var token = TokenGenerator.GenerateHelpDeskToken(Identity, new Claim("Service", "Attachment"));
                    AttachmentService.Connection.ApplyToken(token);
                    // The stored file is deleted before the activity rows. If this call throws,
                    // the rows remain and the purge stops.
                    await AttachmentService.DeleteAttachment(attachmentActivity.FileId);
                    AttachmentActivityDataProvider.Delete(activity.ActivityId);
                    break;

                case "inboundemail":
                case "outboundemail":
                    // Both email types share this case, and the inner check picks the matching
                    // provider. The linked email-address rows are then deleted for either type.
                    if (activity.ActivityType == "inboundemail")
                    {
                        InboundEmailActivityDataProvider.Delete(activity.ActivityId);
                    }
                    else if (activity.ActivityType == "outboundemail")
                    {
                        OutboundEmailActivityDataProvider.Delete(activity.ActivityId);
                    }
                    var emailAddresses =
                        ActivityEmailAddressDataProvider.GetByfk_ActivityEmail_Activity(new[] { activity.ActivityId });

                    foreach (var emailAddress in emailAddresses)
                    {
                        ActivityEmailAddressDataProvider.Delete(emailAddress.ActivityEmailAddressId);
                    }
                    break;

                case "note":
                    NoteActivityDataProvider.Delete(activity.ActivityId);
                    break;

                case "remotecontrol":
                    RemoteControlActivityDataProvider.Delete(activity.ActivityId);
                    break;

                case "devicecapture":
                    DeviceCaptureActivityDataProvider.Delete(activity.ActivityId);
                    break;

                case "ticket":
                    TicketActivityDataProvider.Delete(activity.ActivityId);
                    break;

                default:
                    throw new NotSupportedException("Unsupported activity type for purge: " + activity.ActivityType);
            }

            // For every handled type, the general activity row is deleted last, after its
            // type-specific rows.
            ActivityDataProvider.Delete(activity.ActivityId);

            Log.TraceEnd();
        }
    }
}
