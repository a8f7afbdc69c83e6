/*
 * Serves outbound email activities on top of a generic activity type provider. The To and CC
 * recipients are kept as separate address rows through an email address data provider. Reads call
 * the base provider and then hide drafts the caller did not create when the
 * "EmailLocalAttachments" toggle is on. They also fill the recipient id lists from the address
 * rows and, under "EmailRichTextEditor", swap inline image ids in a Delta-format body for
 * attachment download links. Creation checks status, body and recipients by different rules
 * depending on the toggle. The update and delete checks accept only drafts, and recipient rows are
 * replaced wholesale on update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using log4net;
using QuillJS.Delta.Net;
using Operation = Dratavo.HelpDesk.Framework.Security.Operation;
using Dratavo.HelpDesk.Framework.Client.Connection;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.Security;
using Dratavo.HelpDesk.Framework.Security.Clients;
using Dratavo.HelpDesk.Framework.Security.Extensions;
using Dratavo.HelpDesk.Service.Activity.Database.Interface;
using Dratavo.HelpDesk.Service.Activity.RestApi.Properties;
using Dratavo.HelpDesk.Service.Contracts.Activity;
using Dratavo.HelpDesk.Service.Contracts.Email;
using Newtonsoft.Json;
using Dratavo.HelpDesk.Service.Activity.RestApi.Models;

namespace Dratavo.HelpDesk.Service.Activity.RestApi.Providers.TypeProviders
{
    /// <summary>
    /// Binds the generic provider to the outbound email model and data types, adding recipient rows
    /// and body rewriting around the base CRUD calls.
    /// </summary>
    public class OutboundEmailActivityProvider : ActivityTypeProvider<OutboundEmailActivityModel, OutboundEmailActivityData>
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(OutboundEmailActivityProvider));

        private IActivityEmailAddressDataProvider ActivityEmailDataProvider { get; set; }
        /// <summary>
        /// Set with an `as` cast, so it is null when the injected principal is not a
        /// ClaimsPrincipal. The draft filtering and token generation dereference it, so it must be
        /// a ClaimsPrincipal whenever those paths run.
        /// </summary>
        private ClaimsPrincipal ClaimsPrincipal { get; set; }
        /// <summary>
        /// Mints a fresh token for every inline image whose download link is requested.
        /// </summary>
        public ITokenGenerator TokenGenerator { get; set; }
        /// <summary>
        /// Its connection receives each new token just before a download link is created.
        /// </summary>
        public IAttachmentActivityService AttachmentServiceClient { get; private set; }

        public OutboundEmailActivityProvider(
            IActivityDataProvider activityDataProvider,
            IOutboundEmailActivityDataProvider outboundEmailActivityDataProvider,
            IActivityEmailAddressDataProvider activityEmailDataProvider,
            IPrincipal claimsPrincipal,
            ITokenGenerator tokenGenerator,
            IAttachmentActivityService attachmentActivityService)
            : base(activityDataProvider, outboundEmailActivityDataProvider)
        {
            AttachmentServiceClient = attachmentActivityService;
            ActivityEmailDataProvider = activityEmailDataProvider;
            ClaimsPrincipal = claimsPrincipal as ClaimsPrincipal;
            TokenGenerator = tokenGenerator;
        }

        /// <summary>
        /// Get an activity
        /// </summary>
        /// <param name="generalActivity">The existing activity.</param>
        /// <param name="operation">Opration</param>
        /// <returns>Returns a generated activity. </returns>
        public override ActivityModel GetActivity(ActivityModel generalActivity, Operation operation)
        {
            Log.TraceBegin();

            // A null from the base stays null, but a non-null result of another activity type
            // makes this cast throw.
            var result = (OutboundEmailActivityModel)base.GetActivity(generalActivity, operation);

            if (result != null)
            {
                // The draft check is an exact, case-sensitive match on "draft", so a status of
                // "Draft" is not treated as a draft here.
                if (FeatureToggles.IsEnabled("EmailLocalAttachments") && result.Status.Equals("draft"))
                {
                    // A draft stays visible only if the caller has a UserId claim and its user
                    // info id equals the creator. For example, creator 7 and caller 7 keep it,
                    // while a caller with no UserId claim always gets null.
                    if (!(ClaimsPrincipal.HasClaim((c) => c.Type == "UserId") && result.CreationUserId == ClaimsPrincipal.Identity.GetUserInfoId()))
                    {
                        result = null;
                    }
                }

                if (result != null)
                {
                    // Recipients and body links are filled only for activities that survive the
                    // draft filter, so hidden drafts cost no extra queries.
                    PopulateOutboundEmailActivityModel(result);
                }
            }

            Log.TraceEnd();
            return result;
        }

        /// <summary>
        /// Reads extended part of activity model
        /// </summary>
        /// <param name="result"></param>
        private void PopulateOutboundEmailActivityModel(OutboundEmailActivityModel result)
        {
            if (result != null)
            {
                // Loads every address row of this one activity. The To and CC split below happens
                // in memory.
                var activityEmails = ActivityEmailDataProvider.GetByfk_ActivityEmail_Activity(new[] { result.ActivityId.Value });

                // Only rows whose type matches "To" case-insensitively and whose RecipientId is
                // set become recipient ids. Rows with a null RecipientId are dropped.
                result.RecipientIds = activityEmails.Where((address) => IsToRecipient(address))
                                                    .Select(recipient => recipient.RecipientId).Where(x => x.HasValue)
                                                    .Select(u => u.Value)
                                                    .ToList();

                result.RecipientCCIds = activityEmails.Where((address) => IsCCRecipient(address))
                                                      .Select(recipient => recipient.RecipientId).Where(x => x.HasValue)
                                                      .Select(u => u.Value)
                                                      .ToList();

                if (FeatureToggles.IsEnabled("EmailRichTextEditor"))
                {
                    var body = PopulateImagesWithDownloadLinks(result);
                    // An empty string means no image link was substituted, so the stored body is
                    // left as it was.
                    if (!string.IsNullOrEmpty(body))
                    {
                        result.Body = body;
                    }
                }
            }
        }

        /// <summary>
        /// Gets all activities
        /// </summary>
        /// <param name="generalActivities">The general activities returned by the API.</param>
        /// <returns>A list of generated activities.</returns>
        public override IEnumerable<ActivityModel> GetActivities(IEnumerable<ActivityModel> generalActivities)
        {
            Log.TraceBegin();
            // Materialised once so the filters and the loop below do not re-run the base query.
            // The Cast throws if any base result is not an outbound email model.
            var results = base.GetActivities(generalActivities).Cast<OutboundEmailActivityModel>().ToList();

            if (FeatureToggles.IsEnabled("EmailLocalAttachments"))
            {
                if (ClaimsPrincipal.HasClaim((c) => c.Type == "UserId"))
                {
                    var userId = ClaimsPrincipal.Identity.GetUserInfoId();
                    // Non-drafts always pass, and drafts pass only for their creator. For example,
                    // with caller 3, a draft by 3 and a sent email by 5 are kept, but a draft by 5
                    // is removed.
                    results = results.Where(e => (string.Equals("draft", e.Status) && e.CreationUserId == userId) || (!string.Equals("draft", e.Status))).ToList();
                }
                else
                {
                    // Without a UserId claim no creator can be matched, so every draft is removed.
                    results = results.Where(e => !string.Equals("draft", e.Status)).ToList();
                }
            }

            // Skips the bulk address query entirely when nothing is left after filtering.
            if (results.Any())
            {
                // Every remaining activity must have an ActivityId, because Value throws on a
                // missing one.
                var activityIds = results.Select(activity => activity.ActivityId.Value).ToArray();
                var activityEmailBulk = ActivityEmailDataProvider.GetByfk_ActivityEmail_Activity(activityIds);
                // One query for all activities is grouped by ActivityId, so each activity finds
                // its own rows with a dictionary lookup instead of its own database call.
                var emailActivityDictionary =
                    activityEmailBulk.GroupBy(address => address.ActivityId)
                                     .ToDictionary(pair => pair.Key,
                                                   (pair) =>
                                                   pair.Select((address) => address)
                                                       .ToList());

                foreach (var resultActivity in results)
                {
                    List<ActivityEmailAddressData> activityEmails;

                    // An activity with no address rows is absent from the dictionary and keeps
                    // whatever recipient lists the base model gave it.
                    if (emailActivityDictionary.TryGetValue(resultActivity.ActivityId.Value, out activityEmails))
                    {
                        // Entries with no RecipientId are skipped, as in the single-activity path.
                        resultActivity.RecipientIds = activityEmails.Where((address) => IsToRecipient(address))
                                                      .Select(s => s.RecipientId).Where(x => x.HasValue)
                                                      .Select(u => u.Value)
                                                      .ToList();

                        resultActivity.RecipientCCIds = activityEmails.Where((address) => IsCCRecipient(address))
                                                          .Select(s => s.RecipientId).Where(x => x.HasValue)
                                                          .Select(u => u.Value)
                                                          .ToList();
                    }

                    // The body is rewritten per activity. Every inline image costs a token and a
                    // service call, so large lists with many images multiply those calls.
                    if (FeatureToggles.IsEnabled("EmailRichTextEditor"))
                    {
                        var body = PopulateImagesWithDownloadLinks(resultActivity);
                        if (!string.IsNullOrEmpty(body))
                        {
                            resultActivity.Body = body;
                        }
                    }
                }
            }

            Log.TraceEnd();
            return results;
        }

        /// <summary>
        /// Create a new activity
        /// </summary>
        /// <param name="newActivity">The activity to create.</param>
        /// <returns>The created activity.</returns>
        public override ActivityModel CreateActivity(ActivityModel newActivity)
        {
            if (newActivity == null)
            {
                throw new ArgumentNullException("newActivity");
            }

            var activity = newActivity as OutboundEmailActivityModel;
            if (activity == null)
            {
                throw new ArgumentException("Activity type is not supported by this provider", "newActivity");
            }

            // With the toggle on, an empty status defaults to "draft" for external emails and to
            // "sending" for internal ones. A caller-supplied status is kept.
            if (FeatureToggles.IsEnabled("EmailLocalAttachments"))
            {
                if (string.IsNullOrEmpty(activity.Status) && !activity.IsInternal)
                {
                    activity.Status = "draft";
                }
                else if (string.IsNullOrEmpty(activity.Status))
                {
                    activity.Status = "sending";
                }

                // Drafts skip all content checks. Any other status needs a non-empty body and at
                // least one To or CC recipient. For example, status "sending", body "hi", no To
                // and CC [5] passes, but an empty body fails.
                if (!(activity.Status == "draft" || (!string.IsNullOrEmpty(activity.Body) && (!activity.RecipientIds.IsNullOrEmpty() || !activity.RecipientCCIds.IsNullOrEmpty()))))
                {
                    throw new InvalidInputException(Resources.Error_InvalidOutboundEmailActivity);
                }
            }
            else
            {
                // With the toggle off, the email must be internal, have a body and name at least
                // one To or CC recipient, whatever its status.
                if (!activity.IsInternal || string.IsNullOrEmpty(activity.Body) || (activity.RecipientIds.IsNullOrEmpty() && activity.RecipientCCIds.IsNullOrEmpty()))
                {
                    throw new InvalidInputException(Resources.Error_InvalidOutboundEmailActivity);
                }

                //We are intentionally allowing the user to override the 'sent' status for received emails.
                if (string.IsNullOrEmpty(activity.Status))
                {
                    // Defaults an empty status to "sending" only after validation has passed.
                    activity.Status = "sending";
                }
            }

            // newActivity is the same object as activity, so the status set above reaches the base
            // create.
            return base.CreateActivity(newActivity);
        }

        /// <summary>
        /// Get an activity
        /// </summary>
        /// <param name="activityId">The activity Id to get.</param>
        /// <returns>The activity with the Id.</returns>
        public override ActivityModel GetActivity(int activityId)
        {
            Log.TraceBegin();
            var generalActivity = base.GetActivity(activityId);

            // The `as` cast returns null instead of throwing when the result is not an outbound
            // email model.
            var result = GetActivity(generalActivity) as OutboundEmailActivityModel;
            Log.TraceEnd();
            return result;
        }

        /// <summary>
        /// Update an activity
        /// </summary>
        /// <param name="activity">The new activity to update.</param>
        /// <param name="updateCreationDate">Whether or not to update the creation date for the activity.</param>
        /// <returns>The updated activity.</returns>
        public override ActivityModel UpdateActivity(ActivityModel activity, bool updateCreationDate)
        {
            if (activity == null)
            {
                throw new ArgumentNullException("activity");
            }

            // Rejects other activity types before the base update runs.
            if (!(activity is OutboundEmailActivityModel))
            {
                throw new ArgumentException("Activity type is not supported by this provider", "activity");
            }

            return base.UpdateActivity(activity, updateCreationDate);
        }

        /// <summary>
        /// Adds related activity data.
        /// <param name="activity">The activity.</param>
        /// </summary>
        protected override void InsertRelatedData(OutboundEmailActivityModel activity)
        {
            Log.TraceBegin();
            if (activity != null)
            {
                // Without an ActivityId nothing is inserted and no error is raised.
                if (activity.ActivityId.HasValue)
                {
                    // Each row stores the enum name as RecipientType, which the To and CC filters
                    // compare case-insensitively when reading.
                    var emails = new List<ActivityEmailAddressData>();

                    if (activity.RecipientIds != null)
                    {
                        var recipients =
                            activity.RecipientIds.Select(
                                recipientId =>
                                    new ActivityEmailAddressData { ActivityId = activity.ActivityId.Value, RecipientId = recipientId, RecipientType = RecipientType.To.ToString() });
                        emails.AddRange(recipients);
                    }

                    // A null To or CC list simply adds no rows of that kind.
                    if (activity.RecipientCCIds != null)
                    {
                        var recipientsCC =
                            activity.RecipientCCIds.Select(
                                recipientCCId =>
                                    new ActivityEmailAddressData { ActivityId = activity.ActivityId.Value, RecipientId = recipientCCId, RecipientType = RecipientType.CC.ToString() });
                        emails.AddRange(recipientsCC);
                    }

                    // One insert per row. A recipient id listed twice produces two rows.
                    foreach (var email in emails)
                    {
                        ActivityEmailDataProvider.Insert(email);
                    }
                }
            }

            Log.TraceEnd();
        }

        /// <summary>
        /// Determines whether to reset the creation date.
        /// </summary>
        /// <param name="existingActivity">The existing activity.</param>
        /// <param name="newActivity">The new activity.</param>
        /// <returns>Whether to reset the creation date.</returns>
        protected override bool CanResetCreationDate(OutboundEmailActivityModel existingActivity, OutboundEmailActivityModel newActivity)
        {
            if (existingActivity == null)
            {
                throw new ArgumentNullException("existingActivity");
            }

            if (newActivity == null)
            {
                throw new ArgumentNullException("newActivity");
            }


            // Only the move from "draft" to "sending" asks for a creation date reset. For example,
            // draft to draft, or sending to sent, returns false.
            if (existingActivity.Status == "draft" && newActivity.Status == "sending")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Check if can update an outbound email activity
        /// </summary>
        /// <param name="activity">The activity to update</param>
        /// <returns>true it can update else false</returns>
        protected override bool CanUpdate(OutboundEmailActivityModel activity)
        {
            Log.TraceBegin();
            if (activity == null)
            {
                throw new ArgumentNullException("activity");
            }

            var allowUpdate = false;
            // Only the exact status "draft" permits an update, and every other status is logged at
            // debug level and refused.
            if (string.Equals(activity.Status, "draft"))
            {
                allowUpdate = true;
            }
            else
            {
                Log.DebugFormat("Outbound Email Activity {0} can not be updated because it is not in 'Draft' state", activity.ActivityId.ToString());
            }
            Log.TraceEnd();
            return allowUpdate;
        }

        /// <summary>
        /// Check if can delete an outbound email activity
        /// </summary>
        /// <param name="activity">The activity to delete</param>
        /// <returns>true it can delete else false</returns>
        protected override bool CanDelete(OutboundEmailActivityModel activity)
        {
            Log.TraceBegin();
            if (activity == null)
            {
                throw new ArgumentNullException("activity");
            }

            // Despite its name, this flag holds the delete decision, which also allows only the
            // exact status "draft".
            var allowUpdate = false;
            if (string.Equals(activity.Status, "draft"))
            {
                allowUpdate = true;
            }
            else
            {
                Log.DebugFormat("Outbound Email Activity {0} can not be deleted because it is not in 'Draft' state", activity.ActivityId.ToString());
            }
            Log.TraceEnd();
            return allowUpdate;
        }

        /// <summary>
        /// Updates related activity data.
        /// <param name="activity">The activity.</param>
        /// </summary>
        protected override void UpdateRelatedData(OutboundEmailActivityModel activity)
        {
            Log.TraceBegin();
            if (activity == null)
            {
                throw new ArgumentNullException("activity");
            }

            if (!activity.ActivityId.HasValue)
            {
                throw new ArgumentException("Activity must have an Activity ID to update");
            }

            // Recipients are replaced rather than merged. All existing rows are deleted and the
            // model's lists are inserted afresh, so null lists leave the activity with no
            // recipients.
            var emailsToBeDeleted = ActivityEmailDataProvider.GetByfk_ActivityEmail_Activity(new[] { activity.ActivityId.Value });
            foreach (var email in emailsToBeDeleted)
            {
                ActivityEmailDataProvider.Delete(email.ActivityEmailAddressId);
            }

            // Reuses the create path for re-inserting. It must run after the deletes, or the old
            // and new rows would both remain.
            InsertRelatedData(activity);
            Log.TraceEnd();
        }

        /// <summary>
        /// Deletes related activity data.
        /// <param name="activity">The activity.</param>
        /// </summary>
        protected override void DeleteRelatedData(OutboundEmailActivityModel activity)
        {
            Log.TraceBegin();
            if (activity == null)
            {
                throw new ArgumentNullException("activity");
            }

            if (!activity.ActivityId.HasValue)
            {
                throw new ArgumentException("Activity must have an Activity ID to delete");
            }

            // Deletes every address row of the activity one by one by its row id.
            var emailsToBeDeleted = ActivityEmailDataProvider.GetByfk_ActivityEmail_Activity(new[] { activity.ActivityId.Value });
            foreach (var email in emailsToBeDeleted)
            {
                ActivityEmailDataProvider.Delete(email.ActivityEmailAddressId);
            }

            Log.TraceEnd();
        }

        protected override OutboundEmailActivityModel ToModel(ActivityModel generalActivity, OutboundEmailActivityData data)
        {
            // Combines the general activity fields with the type-specific data row into the
            // outbound model.
            return data.ToModel(generalActivity);
        }

        protected override OutboundEmailActivityData ToData(OutboundEmailActivityModel model)
        {
            // Converts the model back into the type-specific data row for storage.
            return model.ToData();
        }


        /// <summary>
        /// Case-insensitive, so a stored "to" or "TO" still counts as a To recipient.
        /// </summary>
        private static bool IsToRecipient(ActivityEmailAddressData address)
        {
            return string.Equals(address.RecipientType, RecipientType.To.ToString(), StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsCCRecipient(ActivityEmailAddressData address)
        {
            return string.Equals(address.RecipientType, RecipientType.CC.ToString(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns the re-serialised body when at least one image link was set, otherwise an empty
        /// string that callers treat as "keep the original body".
        /// </summary>
        private string PopulateImagesWithDownloadLinks(OutboundEmailActivityModel activity)
        {
            var result = string.Empty;
            var bodyUpdated = false;
            // A null here means the body could not be read as Delta content, and the method
            // returns an empty string.
            var richContent = activity.Body.ToDeltaFormat();

            if (richContent != null)
            {
                // Only image insert operations carrying an ImageId are looked up. Other operations
                // pass through untouched.
                foreach (var attachmentInsert in richContent.Ops.OfType<InsertImageOperation>().Where(n => n.ImageId.HasValue))
                {
                    try
                    {
                        // Each image gets a new token built from the caller's identity plus a
                        // Service=Attachment claim. The identity must be a ClaimsIdentity, or the
                        // cast throws.
                        var token = TokenGenerator.GenerateHelpDeskToken((ClaimsIdentity)ClaimsPrincipal.Identity, new Claim("Service", "Attachment"));
                        AttachmentServiceClient.Connection.ApplyToken(token);
                        // Waiting on Result blocks the thread, and failures arrive wrapped in an
                        // AggregateException, which the catch below logs so the remaining images
                        // are still processed.
                        var downloadLink = AttachmentServiceClient.CreateDownload(attachmentInsert.ImageId.Value, true).Result;
                        if (!string.IsNullOrEmpty(downloadLink))
                        {
                            // Changes the operation in place inside richContent, so the
                            // serialisation below picks up the new link.
                            attachmentInsert.Insert.ImageContent = downloadLink;
                            bodyUpdated = true;
                        }

                    }
                    catch (AggregateException e)
                    {
                        // Other exception types are not caught here and escape to the read method
                        // that called this.
                        Log.Error("Failed to obtain download link for inline imageId: " + attachmentInsert.ImageId, e);
                    }
                }

                if (bodyUpdated)
                {
                    // Serialises the whole Delta document back to JSON, replacing the body only
                    // because some image changed.
                    result = JsonConvert.SerializeObject(richContent); ;
                }
            }
            return result;
        }
    }
}
