/*
 * Loads, creates and updates inbound email activities on top of the generic activity provider,
 * adding their To and CC recipients and, behind a feature toggle, rewriting the HTML body. On
 * reads, recipient ids come from the stored email-address rows of each activity. When the toggle
 * is on, inline images whose activityid attribute matches a child activity get a freshly requested
 * download link as their src. Creation needs a creation user and defaults an empty status to
 * "received". Updates are refused unless the stored copy is still "interim". InsertRelatedData
 * writes one email-address row per recipient id.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using HtmlAgilityPack;
using log4net;
using Dratavo.HelpDesk.Framework.Client.Connection;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.Security.Clients;
using Dratavo.HelpDesk.Service.Activity.Database.Interface;
using Dratavo.HelpDesk.Service.Activity.RestApi.Models;
using Dratavo.HelpDesk.Service.Activity.RestApi.Properties;
using Dratavo.HelpDesk.Service.Contracts.Activity;
using Dratavo.HelpDesk.Service.Contracts.Email;

namespace Dratavo.HelpDesk.Service.Activity.RestApi.Providers.TypeProviders
{
    public class InboundEmailActivityProvider : ActivityTypeProvider<InboundEmailActivityModel, InboundEmailActivityData>
    {
        /// <summary>
        /// Default status that CreateActivity assigns when the incoming model has none.
        /// </summary>
        private const string ReceivedStatus = "received";
        private static readonly ILog Log = LogManager.GetLogger(typeof(InboundEmailActivityProvider));

        public InboundEmailActivityProvider(IActivityDataProvider activityDataProvider, IInboundEmailActivityDataProvider inboundEmailActivityDataProvider, IActivityEmailAddressDataProvider activityEmailDataProvider, IAttachmentActivityService attachmentService, ITokenGenerator tokenGenerator, IPrincipal claimsPrincipal)
            : base(activityDataProvider, inboundEmailActivityDataProvider)
        {
            ActivityEmailDataProvider = activityEmailDataProvider;
            AttachmentService = attachmentService;
            TokenGenerator = tokenGenerator;
            // The as-cast leaves this null when the injected principal is not a ClaimsPrincipal;
            // the inline-image rewrite reads its Identity to build tokens.
            ClaimsPrincipal = claimsPrincipal as ClaimsPrincipal;
        }

        public IAttachmentActivityService AttachmentService { get; private set; }
        private IActivityEmailAddressDataProvider ActivityEmailDataProvider { get; set; }
        private ITokenGenerator TokenGenerator { get; set; }
        private ClaimsPrincipal ClaimsPrincipal { get; set; }

        public override ActivityModel GetActivity(ActivityModel generalActivity, Framework.Security.Operation operation)
        {
            Log.TraceBegin();
            // A null result from the base passes through unchanged; a non-null result of another
            // model type makes this cast throw InvalidCastException.
            var inboundEmail = (InboundEmailActivityModel) base.GetActivity(generalActivity, operation);
            if (inboundEmail != null)
            {
                // Queries with a one-element id array; ActivityId.Value throws if the loaded model
                // has no id.
                var addresses = ActivityEmailDataProvider.GetByfk_ActivityEmail_Activity(new[] {inboundEmail.ActivityId.Value});
                // Materialized with ToList; rows whose RecipientType is neither To nor CC are
                // dropped from both lists.
                inboundEmail.RecipientIds = addresses.Where(address => IsToRecipient(address)).Select(recipient => recipient.RecipientId.Value).ToList();
                inboundEmail.RecipientCCIds = addresses.Where(address => IsCCRecipient(address)).Select(recipient => recipient.RecipientId.Value).ToList();

                // The toggle is read on every call, so switching it affects the next read without
                // reloading the provider.
                if (FeatureToggles.IsEnabled("InboundEmailInlineAttachments"))
                {
                    inboundEmail.Body = UpdateHtmlBodyWithDownloadLinks(inboundEmail);
                }
            }
            Log.TraceEnd();
            return inboundEmail;
        }

        public override IEnumerable<ActivityModel> GetActivities(IEnumerable<ActivityModel> generalActivities)
        {
            Log.TraceBegin();
            // ToList keeps the same model instances, so the recipient and body changes below show
            // in the returned list; Cast throws if the base yields another model type.
            var inboundEmails = base.GetActivities(generalActivities).Cast<InboundEmailActivityModel>().ToList();

            if (inboundEmails.Any())
            {
                var inboundEmailIds = inboundEmails.Select(activity => activity.ActivityId.Value).ToArray();
                // One query covers all activities, grouped by ActivityId; e.g. ids 5 and 9 with
                // rows only for 5 give a dictionary holding just key 5.
                var activitiesRecipients = ActivityEmailDataProvider.GetByfk_ActivityEmail_Activity(inboundEmailIds).GroupBy(address => address.ActivityId).ToDictionary(pair => pair.Key, pair => pair.Select(address => address).ToList());

                foreach (var inboundEmail in inboundEmails)
                {
                    List<ActivityEmailAddressData> activitiesRecipient;
                    // Activities without any address rows keep whatever recipient values the base
                    // put on them.
                    if (activitiesRecipients.TryGetValue(inboundEmail.ActivityId.Value, out activitiesRecipient))
                    {
                        // Unlike GetActivity these are lazy Select queries over the grouped list,
                        // evaluated each time a caller enumerates them.
                        inboundEmail.RecipientIds = activitiesRecipient.Where(address => IsToRecipient(address)).Select(s => s.RecipientId.Value);
                        inboundEmail.RecipientCCIds = activitiesRecipient.Where(address => IsCCRecipient(address)).Select(s => s.RecipientId.Value);
                    }

                    // Runs for every activity, including ones without address rows, and reads the
                    // toggle once per activity.
                    if (FeatureToggles.IsEnabled("InboundEmailInlineAttachments"))
                    {
                        inboundEmail.Body = UpdateHtmlBodyWithDownloadLinks(inboundEmail);
                    }
                }
            }

            Log.TraceEnd();
            return inboundEmails;
        }

        public override ActivityModel CreateActivity(ActivityModel newActivity)
        {
            if (newActivity == null)
            {
                throw new ArgumentNullException("newActivity");
            }

            var newInboundEmailActivity = newActivity as InboundEmailActivityModel;
            if (newInboundEmailActivity == null)
            {
                throw new ArgumentException("Activity type is not supported by this provider", "newActivity");
            }

            // A creation user id is the only field this provider requires on top of the type
            // check.
            if (!newInboundEmailActivity.CreationUserId.HasValue)
            {
                throw new InvalidInputException(Resources.Error_InvalidInboundEmailActivity);
            }

            // Null or empty status becomes "received"; a whitespace-only status is kept as given.
            if (string.IsNullOrEmpty(newInboundEmailActivity.Status))
            {
                //For activities with status
                newInboundEmailActivity.Status = ReceivedStatus;
            }

            // The original reference is passed on; it is the same object whose Status may have
            // just been set.
            return base.CreateActivity(newActivity);
        }

        public override ActivityModel UpdateActivity(ActivityModel activity, bool updateCreationDate)
        {
            Log.TraceBegin();
            if (activity == null)
            {
                throw new ArgumentNullException("activity");
            }

            var newInboundEmailActivity = activity as InboundEmailActivityModel;
            if (newInboundEmailActivity == null)
            {
                throw new ArgumentException("Activity type is not supported by this provider", "activity");
            }

            InboundEmailActivityModel dbInboundEmailActivity = null;
            // Without an id nothing is loaded, so the next check reports the activity as missing.
            if (activity.ActivityId.HasValue)
            {
                var activityData = ActivityTypeDataProvider.Get(activity.ActivityId, true);
                // The stored row is mapped onto a fresh model, so the status checked below is the
                // persisted one, not the incoming one.
                dbInboundEmailActivity = activityData != null ? this.ToModel(new InboundEmailActivityModel(), (InboundEmailActivityData)activityData) : null;
            }

            if (dbInboundEmailActivity == null)
            {
                throw new ArgumentException("Activity does not exist", "activity");
            }

            // Case-insensitive, so "Interim" passes; a null status fails and shows as "[null]" in
            // the message.
            if (!string.Equals(dbInboundEmailActivity.Status, "interim", StringComparison.OrdinalIgnoreCase))
            {
                throw new System.Security.SecurityException(string.Format(CultureInfo.InvariantCulture, "Activity status ('{0}') does not allow update", dbInboundEmailActivity.Status ?? "[null]"));
            }

            // The trace end is logged only on this path; each exception above leaves the trace
            // without its end entry.
            Log.TraceEnd();
            return base.UpdateActivity(newInboundEmailActivity, updateCreationDate);
        }

        /// <summary>
        /// Called with an activity whose ActivityId is already set, since every row reads
        /// ActivityId.Value; null recipient lists are skipped, and duplicate ids produce duplicate
        /// rows.
        /// </summary>
        protected override void InsertRelatedData(InboundEmailActivityModel activity)
        {
            Log.TraceBegin();
            var activityEmailAddresses = new List<ActivityEmailAddressData>();
            if (activity.RecipientIds != null)
            {
                // RecipientType is stored as the enum name, the same string IsToRecipient and
                // IsCCRecipient compare against.
                var toAddresses = activity.RecipientIds.Select(recipientId => new ActivityEmailAddressData { ActivityId = activity.ActivityId.Value, RecipientId = recipientId, RecipientType = Contracts.Email.RecipientType.To.ToString() });
                activityEmailAddresses.AddRange(toAddresses);
            }

            if (activity.RecipientCCIds != null)
            {
                var ccAddresses = activity.RecipientCCIds.Select(recipientCCId => new ActivityEmailAddressData { ActivityId = activity.ActivityId.Value, RecipientId = recipientCCId, RecipientType = Contracts.Email.RecipientType.CC.ToString() });
                activityEmailAddresses.AddRange(ccAddresses);
            }

            foreach (var item in activityEmailAddresses)
            {
                // Rows are inserted one at a time, To rows before CC rows, in list order.
                ActivityEmailDataProvider.Insert(item);
            }

            Log.TraceEnd();
        }

        protected override InboundEmailActivityModel ToModel(ActivityModel generalActivity, InboundEmailActivityData data)
        {
            return data.ToModel(generalActivity);
        }

        protected override InboundEmailActivityData ToData(InboundEmailActivityModel model)
        {
            return model.ToData();
        }

        private static bool IsToRecipient(ActivityEmailAddressData address)
        {
            // Case-insensitive, so stored values such as "to" or "TO" still count as To
            // recipients.
            return string.Equals(address.RecipientType, Contracts.Email.RecipientType.To.ToString(), StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsCCRecipient(ActivityEmailAddressData address)
        {
            return string.Equals(address.RecipientType, Contracts.Email.RecipientType.CC.ToString(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Update any images in the Email Body to have links to the downloadable versions
        /// </summary>
        private string UpdateHtmlBodyWithDownloadLinks(InboundEmailActivityModel inboundEmail)
        {
            // Change the image sources to download links
            var mainNode = HtmlHelper.GetMainNode(inboundEmail.Body);
            // The body is parsed even when no attachments exist, so the returned body is always
            // the re-serialized main node.
            var imageNodes = HtmlHelper.GetImageNodes(mainNode);
            // Child activities of this email, treated here as its attachments and matched against
            // image activityid attributes.
            var attachments = GetActivitiesByParentId(inboundEmail.ActivityId.Value);
            if (!attachments.IsNullOrEmpty())
            {
                var activitiesIds = attachments.Select(s => s.ActivityId.Value);
                // Images without a numeric activityid read as 0; e.g. attachments 12 and 15 with
                // images activityid="12" and a plain img match only the first.
                var inlineNodes = imageNodes.Where(n => activitiesIds.Contains(n.GetAttributeValue("activityid", 0)));
                foreach (var node in inlineNodes)
                {
                    var activityId = node.GetAttributeValue("activityid", 0);
                    try
                    {
                        // A new token with a Service=Attachment claim is generated per image and
                        // applied to the shared attachment connection before each download
                        // request.
                        var token = TokenGenerator.GenerateHelpDeskToken(ClaimsPrincipal.Identity as ClaimsIdentity, new[] { new Claim("Service", "Attachment") });
                        AttachmentService.Connection.ApplyToken(token);
                        // Blocks on the task; failures inside it surface as AggregateException,
                        // caught below per image.
                        var downloadLink = AttachmentService.CreateDownload(activityId, true).Result;

                        // An empty link leaves the image's original src and style untouched.
                        if (!string.IsNullOrEmpty(downloadLink))
                        {
                            node.SetAttributeValue("src", downloadLink);

                            // If it was in a data-uri inside <body> then it may have the height/width/style attributes defined
                            node.Attributes.Remove("style");
                            // Replaces any inline sizing with auto height and width capped at the
                            // container width, so the downloaded image scales to fit.
                            node.Attributes.Add("style", "height: auto; width: auto; max-width: 100%;");
                        }
                    }
                    catch (AggregateException ex)
                    {
                        // The loop continues, so one failed image does not stop the rest from
                        // being rewritten.
                        Log.Error("Failed to obtain download link for inbound email inline activityid: " + activityId, ex);
                    }
                }
            }
            return mainNode.OuterHtml;
        }
    }
}
