/*
 * Intercepts POST requests to "{parentActivityId}/activities/email/send" on each configured
 * endpoint, forwards them to the email REST API's "send" route, and keeps an outbound-email
 * activity in step with each request. Before forwarding, ValidateRequest requires a
 * "Service"/"Activity" claim and an existing parent activity. SetRequestBody then rewrites the
 * JSON body: it resolves recipients to user records, creates or updates the draft email activity,
 * turns inline base64 images into attachment activities, links attachments, and stamps the
 * activity id onto the forwarded email. After a successful send, ProcessResponse marks that
 * activity "sending" and returns it in place of the downstream body.
 */
namespace Dratavo.HelpDesk.Service.Activity.RestApi.Middleware
{
    using Framework.Client.Models;
    using Framework.Core;
    using Framework.Security.Clients;
    using Framework.Security.Models;
    using Framework.SelfHost;
    using Framework.SelfHost.Configuration;
    using Framework.SelfHost.Middleware;
    using Framework.SelfHost.Swagger;
    using Microsoft.Owin;
    using Newtonsoft.Json;
    using Properties;
    using QuillJS.Delta.Net;
    using Providers;

    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Security.Claims;
    using System.Security.Principal;
    using System.Threading.Tasks;
    using System.Net.Http;
    using System.Net.Http.Formatting;
    using System.Net;

    using Service.Contracts.Activity;
    using Service.Contracts.Attachment;
    using Service.Contracts.Email;
    using Service.Contracts.UserInfo;

    public class EmailServiceAdapter : ServiceAdapterMiddleware
    {
        #region Constants and Fields

        /// <summary>
        /// The route template puts this name in braces, and ValidateRequest and
        /// ProcessEmailActivity read the matched path segment back from requestValues under the
        /// same key, so the template and the lookups must keep the same text.
        /// </summary>
        private const string ParentActivityIdPlaceholder = "parentActivityId";

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(EmailServiceAdapter));

        #endregion

        #region Constructors and Destructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="EmailServiceAdapter" /> class.
        /// </summary>
        /// <param name="next">The middleware next.</param>
        /// <param name="activityServiceConfig">The Activity service configuration.</param>
        /// <param name="getEmailRestApiConnection">The connection.</param>
        /// <param name="getActivityProvider">The activity provider.</param>
        /// <param name="getUserInfoService">The user-info service.</param>
        /// <param name="getAttachmentActivityService">The attachment-activity service.</param>
        /// <param name="oauthAudience">The authentication data.</param>
        /// <param name="tokenDurationInSeconds">Custom token duration.</param>
        /// <param name="getEmailService">The email service.</param> 
        public EmailServiceAdapter(
            OwinMiddleware next,
            ServiceConfigSection activityServiceConfig,
            Func<IRestApiConnection> getEmailRestApiConnection,
            Func<IActivityProvider> getActivityProvider,
            Func<IUserInfoService> getUserInfoService,
            Func<IAttachmentActivityService> getAttachmentActivityService,
            JwtAudience oauthAudience,
            int? tokenDurationInSeconds,
            Func<IEmailService> getEmailService)
            : base(next, activityServiceConfig, getEmailRestApiConnection, null, true, oauthAudience, tokenDurationInSeconds, "Email")
        {
            // The service clients are kept as factories rather than instances, so each method
            // below calls them again and gets a client on which it applies the current caller's
            // token.
            this.GetActivityProvider = getActivityProvider;
            this.GetEmailService = getEmailService;
            this.GetUserInfoService = getUserInfoService;
            this.GetAttachmentActivityService = getAttachmentActivityService;

            // EndPoint is a comma-separated list; empty entries are dropped, so "a,,b" gives two
            // mappings. Each endpoint gets an identical POST-only mapping onto the downstream
            // "send" route.
            foreach (var endpoint in this.HostServiceConfig.EndPoint.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // The doubled braces in the format string escape to literal braces, so the source
                // route becomes "{parentActivityId}/activities/email/send".
                this.Mappings.Add(new ServiceAdapterMapping(
                    endpoint,
                    string.Format("{{{0}}}/activities/email/send", ParentActivityIdPlaceholder),
                    "send",
                    false,
                    new[] { "POST" }));
            }
        }

        #endregion

        #region Properties

        private Func<IActivityProvider> GetActivityProvider
        {
            get;
            set;
        }

        /// <summary>
        /// Obtained through PrepareUserInfoService, which applies the caller's token to the
        /// client's connection before it is used.
        /// </summary>
        private Func<IUserInfoService> GetUserInfoService
        {
            get;
            set;
        }

        /// <summary>
        /// Obtained through PrepareEmailService, which applies the caller's token before
        /// ValidateRecipients is called.
        /// </summary>
        private Func<IEmailService> GetEmailService
        {
            get;
            set;
        }

        /// <summary>
        /// ProcessBase64Image applies the token to this client's connection itself before uploading
        /// or reading attachments.
        /// </summary>
        private Func<IAttachmentActivityService> GetAttachmentActivityService
        {
            get;
            set;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the swagger adapter.
        /// </summary>
        /// <param name="getEmailRestApiConnection">The Email RestApi connection.</param>
        public static SwaggerServiceAdapter GetSwaggerAdapter(Func<IRestApiConnection> getEmailRestApiConnection)
        {
            // The documented response type is OutboundEmailActivityModel rather than the
            // downstream model, because on success ProcessResponse writes the updated activity as
            // the response body.
            return new SwaggerServiceAdapter
            {
                Name = "EmailServiceAdapter",
                GetConnection = getEmailRestApiConnection,
                Mappings =
                        new[]
                        {
                            new SwaggerServiceAdapterMapping
                            {
                                Name = "SendEmail",
                                SourcePath = "/{id}/activities/email/send",
                                DestinationPath = "/send",
                                DestinationResponseType = typeof(OutboundEmailActivityModel),
                                MapSubRoutes = false
                            }
                        }
            };
        }

        /// <summary>
        /// Links the given attachment activities to the outbound email and returns the linked
        /// models in input order. A null id list throws. Ids whose activity can't be found are
        /// logged and skipped, so the result may be shorter than the input. Each found attachment
        /// is handled in one of three ways: it is reused as is, it is reparented in place, or it is
        /// copied under the email.
        /// </summary>
        public IEnumerable<AttachmentActivityModel> CreateOutboundEmailAttachmentActivity(
               IEnumerable<int> attachmentActivityIds, int? outboundEmailActivityId, IIdentity identity)
        {
            if (attachmentActivityIds == null)
            {
                throw new ArgumentNullException("attachmentActivityIds");
            }

            var models = new List<AttachmentActivityModel>();
            var ap = this.GetActivityProvider();
            foreach (int attachmentId in attachmentActivityIds)
            {
                var existingAtachment = (AttachmentActivityModel)ap.GetActivity(attachmentId);
                if (existingAtachment != null)
                {

                    // Check what type of implementation is being used and skip apropriate code paths
                    if (FeatureToggles.IsEnabled("EmailLocalAttachments") && existingAtachment.ParentActivityId == outboundEmailActivityId)
                    {                 
                        // With EmailLocalAttachments on, an attachment already under this email is
                        // kept unchanged, so repeated sends don't duplicate it. Because int?
                        // equality treats two nulls as equal, an orphan also matches here when
                        // outboundEmailActivityId is null.
                        models.Add(existingAtachment);
                        continue;
                    }
                    if (FeatureToggles.IsEnabled("EmailRichTextEditor") && !existingAtachment.ParentActivityId.HasValue)
                    {
                        //If attachment ios orphaned , assign it to the outbound Email
                        existingAtachment.ParentActivityId = outboundEmailActivityId;
                        // With EmailRichTextEditor on, an orphan attachment is given this email as
                        // parent and saved, so it keeps its own activity. The model returned by
                        // the provider is added in place of the local one.
                        var apiAtachment = (AttachmentActivityModel)ap.CreateOrUpdateActivity(existingAtachment.ToInternalModel(), identity);
                        models.Add(apiAtachment);
                        continue;
                    }

                    //Create a new attachment
                    var attachmentActivity = new AttachmentActivityModel
                    { FileId = existingAtachment.FileId, FileName = existingAtachment.FileName, FileSize = existingAtachment.FileSize, ParentActivityId = outboundEmailActivityId };
                    // In every other case, such as an attachment under another parent or both
                    // toggles off, a new attachment activity pointing at the same FileId is
                    // created under the email, and the original stays with its old parent.
                    attachmentActivity = (AttachmentActivityModel)ap.CreateOrUpdateActivity(attachmentActivity.ToInternalModel(), identity);
                    models.Add(attachmentActivity);
                }
                else
                {
                    // A missing attachment doesn't fail the send; it is only logged at debug
                    // level.
                    Log.DebugFormat("Attachment activity {0} could not be retrieved", attachmentId);
                }
            }

            return models;
        }

        /// <summary>
        /// Checks run in order: null arguments throw, then any objection from the base class is
        /// returned, then a missing claim gives 403, then an unknown parent activity gives 404. A
        /// null result means the request may proceed.
        /// </summary>
        protected override HttpResponseMessage ValidateRequest(
            IOwinContext context,
            ServiceAdapterMapping requestMapping,
            Dictionary<string, string> requestValues)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            if (requestMapping == null)
            {
                throw new ArgumentNullException("requestMapping");
            }

            if (requestValues == null)
            {
                throw new ArgumentNullException("requestValues");
            }

            var validationResult = base.ValidateRequest(context, requestMapping, requestValues);

            if (validationResult != null)
            {
                return validationResult;
            }

            // The authenticated caller must carry a claim of type "Service" with value "Activity".
            if (!context.Authentication.User.HasClaim("Service", "Activity"))
            {
                return new HttpResponseMessage(HttpStatusCode.Forbidden);
            }

            var activityProvider = this.GetActivityProvider();

            string parentActivityIdValue;
            if (requestValues.TryGetValue(ParentActivityIdPlaceholder, out parentActivityIdValue))
            {
                ActivityModel activity = null;
                int id;

                // A value that isn't an integer, such as "abc", leaves activity null and gives the
                // same 404 as an id with no activity. When the placeholder is absent from
                // requestValues, the parent check is skipped entirely.
                if (int.TryParse(parentActivityIdValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
                {
                    activity = activityProvider.GetActivity(id);
                }

                if (activity == null)
                {
                    return new HttpResponseMessage(HttpStatusCode.NotFound);
                }
            }

            return null;
        }

        /// <summary>
        /// Processes the response.
        /// </summary>
        /// <param name="context">The OWIN context.</param>
        /// <param name="incomingResponse">The incoming response.</param>
        /// <param name="requestMapping">The request mapping.</param>
        /// <param name="requestValues">The request values.</param>
        protected override async Task ProcessResponse(
            IOwinContext context,
            HttpResponseMessage incomingResponse,
            ServiceAdapterMapping requestMapping,
            Dictionary<string, string> requestValues)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            if (incomingResponse == null)
            {
                throw new ArgumentNullException("incomingResponse");
            }

            if (requestMapping == null)
            {
                throw new ArgumentNullException("requestMapping");
            }

            if (requestValues == null)
            {
                throw new ArgumentNullException("requestValues");
            }
            // Only successful responses on a route ending in "/send" (case-insensitive) are
            // rewritten. Failed sends and all other routes pass through the base class unchanged.
            if(requestMapping.SourceRoute.EndsWith("/send", StringComparison.OrdinalIgnoreCase) && incomingResponse.IsSuccessStatusCode)
            {
                  OutboundEmailActivityModel updatedactivityModel = null;

                  // The downstream reply is read as OutboundEmailModel, and its ActivityId must be
                  // set, otherwise UpdateEmailActivityStatus throws ArgumentException.
                  var responseModel = await incomingResponse.Content.ReadAsAsync<OutboundEmailModel>(); 

                  updatedactivityModel = UpdateEmailActivityStatus(responseModel, context);
                  // The status code and headers come from the downstream response and are set
                  // before any body bytes are written.
                  context.Response.StatusCode = (int)incomingResponse.StatusCode;
                  CopyResponseHeaders(incomingResponse, context.Response);

                  // The content type is set after the headers are copied, because the body written
                  // below is the activity model serialized as JSON, not the downstream content.
                  context.Response.ContentType = "application/json; charset=UTF-8";
                  var jsonSerializer = new JsonSerializer();
                  // The StreamWriter is never disposed, so the FlushAsync below is what pushes the
                  // buffered JSON into the response body; without it the client could receive an
                  // empty body.
                  var writer = new StreamWriter(context.Response.Body);
                  jsonSerializer.Serialize(writer, updatedactivityModel);
                  await writer.FlushAsync();
            }
            else
            {
                await base.ProcessResponse(context, incomingResponse, requestMapping, requestValues);
            }
         
        }

        /// <summary>
        /// For the send route, the incoming JSON body is replaced by a rewritten OutboundEmailModel
        /// carrying the activity id; other routes use the base behaviour. Building the body here
        /// also creates or updates the email activity and its attachments, so those side effects
        /// happen before the downstream call.
        /// </summary>
        protected override async Task SetRequestBody(
            IOwinContext context,
            HttpRequestMessage outgoingRequest,
            ServiceAdapterMapping requestMapping,
            Dictionary<string, string> requestValues)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            if (outgoingRequest == null)
            {
                throw new ArgumentNullException("outgoingRequest");
            }

            if (requestMapping == null)
            {
                throw new ArgumentNullException("requestMapping");
            }

            if (requestValues == null)
            {
                throw new ArgumentNullException("requestValues");
            }

            if (requestMapping.SourceRoute.EndsWith("/send", StringComparison.OrdinalIgnoreCase))
            {
                var outboundEmail = JsonConvert.DeserializeObject<OutboundEmailModel>(context.Request.Body.ReadStreamAsString());

                // Recipient conversion runs only with EmailRichTextEditor on and a non-null
                // recipient list; otherwise the recipients are forwarded as received.
                if (FeatureToggles.IsEnabled("EmailRichTextEditor") && outboundEmail.Recipients != null)
                {
                    var recipients = new List<RecipientEmailAddressModel>();
                    var userInfoService = this.PrepareUserInfoService(context);
                    // filter disabled users
                    if (FeatureToggles.IsEnabled("FilterOutboundEmailRecipients"))
                    {
                        var emailService = this.PrepareEmailService(context);
                        // With FilterOutboundEmailRecipients on, the list returned by
                        // ValidateRecipients replaces the recipients before conversion. Result
                        // blocks this thread until the call completes.
                        outboundEmail.Recipients = emailService.ValidateRecipients(outboundEmail.Recipients).Result;
                    }

                    // Each pass hands ConvertRecipientsToUsers only the recipients of one type, so
                    // its step that appends other-type recipients adds nothing here. Example: To a
                    // and CC b give one pass with [a] and one with [b]; types with no recipients
                    // are skipped. Recipients that resolve to no user drop out of the list.
                    foreach (RecipientType recipientTypeItem in Enum.GetValues(typeof(RecipientType)))
                    {
                        var recipientList = outboundEmail.Recipients.Where(r => r.RecipientType == recipientTypeItem).ToList();

                        if (!recipientList.IsNullOrEmpty())
                        {
                            recipients.AddRange(ConvertRecipientsToUsers(userInfoService, recipientList, recipientTypeItem));
                        }
                    }

                    // Replace the old email to the new converted list
                    outboundEmail.Recipients = recipients;
                }

                // The activity's id is copied onto the email so that the downstream service and
                // ProcessResponse refer to the same activity.
                OutboundEmailActivityModel outboundEmailActivity = await this.ProcessEmailActivity(outboundEmail, context, requestValues);

                outboundEmail.ActivityId = outboundEmailActivity.ActivityId;

                // The rewritten model is sent as JSON through JsonMediaTypeFormatter and replaces
                // whatever content the outgoing request had.
                var requestBodyContent = new ObjectContent<OutboundEmailModel>(outboundEmail, new JsonMediaTypeFormatter());
                outgoingRequest.Content = requestBodyContent;
            }
            else
            {
                await base.SetRequestBody(context, outgoingRequest, requestMapping, requestValues);
            }
        }

        /// <summary>
        /// Converts the recipients to users.
        /// </summary>
        /// <param name="userInfoService">User information service to use.</param>
        /// <param name="recipientEmails">Recipients represented as e-mail addresses.</param>
        /// <param name="recipientType">Type of the recipient.</param>
        /// <returns>Converted user recipients.</returns>
        private static List<RecipientEmailAddressModel> ConvertRecipientsToUsers(
            IUserInfoService userInfoService,
            List<RecipientEmailAddressModel> recipientEmails,
            RecipientType recipientType)
        {
            if (userInfoService == null)
            {
                throw new ArgumentNullException("userInfoService");
            }

            if (recipientEmails == null)
            {
                throw new ArgumentNullException("recipientEmails");
            }

            // Recipients with a UserInfoId are resolved in one batch search. Those without one are
            // deduplicated by address and looked up in parallel. The results are merged by the
            // user's email, ignoring case, into one recipient of recipientType per user, and input
            // recipients of other types are appended unchanged. Recipients that resolve to no user
            // are left out.
            var convertedRecipients = new List<RecipientEmailAddressModel>();
            var knownUserIds = new List<int>();
            var unknownUserEmails = new Dictionary<string, EmailAddressModel>();
            // A ConcurrentDictionary is needed because the Parallel.ForEach body below writes to
            // it from several threads. OrdinalIgnoreCase makes "A@x" and "a@x" one entry, and a
            // later write for the same email replaces the earlier one.
            var recipientInfoDictionary = new ConcurrentDictionary<string, UserInfoModel>(StringComparer.OrdinalIgnoreCase);
            foreach (var recipientEmail in recipientEmails.Where(r => r.RecipientType == recipientType))
            {
                if (recipientEmail.UserInfoId.HasValue)
                {
                    knownUserIds.Add(recipientEmail.UserInfoId.Value);
                    continue;
                }

                // This dictionary uses the default case-sensitive comparer, so "A@x" and "a@x" are
                // looked up separately but are merged afterwards by recipientInfoDictionary.
                if (!unknownUserEmails.ContainsKey(recipientEmail.Address))
                {
                    unknownUserEmails.Add(recipientEmail.Address, new EmailAddressModel
                    {
                        Address = recipientEmail.Address,
                        Name = recipientEmail.Name
                    });
                }
            }

            // Result blocks until the batch search completes. Ids the search doesn't return
            // produce no recipient.
            if (!knownUserIds.IsNullOrEmpty())
            {
                // Search for all known users in a single call using their IDs.
                // Consumes user recipients that were specified with an ID.
                var knowUsers = userInfoService.SearchUserInfo(null, knownUserIds, null, null, true, null, true, null, true, false, 0).Result;
                foreach (var user in knowUsers)
                {
                    // Entries are keyed by the user's stored email rather than by the recipient's
                    // address, so a user found by id and also by address collapses into one
                    // recipient.
                    recipientInfoDictionary.AddOrUpdate(user.Email, user, (key, oldValue) => user);
                }
            }

            // Search for the unknown users, in parallel, by their e-mail addresses.
            // Consumes user recipients that were specified with an e-mail address.
            Parallel.ForEach(unknownUserEmails, recipient =>
            {
                // Searching by address might get multiple roles (Sender, Recipient) for the same e-mail address, one user. 
                // Another scenario is that users that were sent e-mails may have been disabled. 
                // The search operation used below doesn't look for disabled users by default. By design.
                // These disabled users are looked up below.
                var recipientUser = userInfoService.GetUserInfo(null, null, recipient.Value).Result;
                // A null result means the address matched no user, and that recipient is dropped
                // from the output.
                if (recipientUser != null)
                {
                    recipientInfoDictionary.AddOrUpdate(recipientUser.Email, recipientUser, (key, oldValue) => recipientUser);
                }
            }
            );

            // A snapshot of the concurrent dictionary is taken once the parallel loop has
            // finished. Each output Address is the user's stored email, and Name is the UserName,
            // not the name typed by the client.
            foreach (var m in recipientInfoDictionary.ToDictionary(k => k.Key, k => k.Value, StringComparer.OrdinalIgnoreCase))
            {
                convertedRecipients.Add(new RecipientEmailAddressModel
                {
                    Address = m.Key,
                    UserInfoId = m.Value.UserInfoId,
                    Name = m.Value.UserName,
                    RecipientType = recipientType
                });
            }

            // Recipients of other types are passed through unconverted after the converted ones.
            convertedRecipients.AddRange(recipientEmails.Where(r => r.RecipientType != recipientType));

            return convertedRecipients;
        }

        /// <summary>
        /// Gets a new user-info client from the factory and applies a token built from the current
        /// caller's identity, so lookups run as that caller.
        /// </summary>
        private IUserInfoService PrepareUserInfoService(IOwinContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            var authToken = GetRequestToken(context.Authentication.User.Identity);
            var userInfoService = this.GetUserInfoService();
            userInfoService.Connection.ApplyToken(authToken);

            return userInfoService;
        }

        /// <summary>
        /// Same pattern as PrepareUserInfoService, but for the email service used to validate
        /// recipients.
        /// </summary>
        private IEmailService PrepareEmailService(IOwinContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            var authToken = GetRequestToken(context.Authentication.User.Identity);
            var emailService = this.GetEmailService();
            emailService.Connection.ApplyToken(authToken);

            return emailService;
        }

        /// <summary>
        /// Works only with EmailRichTextEditor on and a body that parses as a Quill delta;
        /// otherwise it returns an empty list and leaves the body unchanged. It deletes child
        /// activities that are no longer referenced, uploads base64 images as attachments,
        /// reparents existing image attachments, and rewrites image operations to hold attachment
        /// ids. The new body is then stored on both the email and the activity. The
        /// outboundEmailActivity must already have an id, because it is used as the parent for
        /// uploads.
        /// </summary>
        public async Task<IEnumerable<AttachmentActivityModel>> ProcessBase64Image(OutboundEmailActivityModel outboundEmailActivity, OutboundEmailModel outboundEmail, IIdentity identity)
        {
            var attachmentActivities = new List<AttachmentActivityModel>();

            if (FeatureToggles.IsEnabled("EmailRichTextEditor"))
            {
                var attachmentActivityService = this.GetAttachmentActivityService();
                var activityProvider = this.GetActivityProvider();
                var authToken = this.GetRequestToken(identity);
                attachmentActivityService.Connection.ApplyToken(authToken);

                // A null result means the body isn't a delta, and all image handling is skipped.
                var deltaFormatted = outboundEmail.Body.ToDeltaFormat();

                if (deltaFormatted != null)
                {
                    // OfType gives a lazy query that the cleanup checks and the loop below each
                    // re-enumerate. It yields the same operation objects each time, so changes
                    // made in the loop show up in the delta serialized at the end.
                    var ImageOperations = deltaFormatted.Ops.OfType<InsertImageOperation>();

                    if (outboundEmailActivity.ChildActivities != null)
                    {
                        foreach (var child in outboundEmailActivity.ChildActivities)
                        {
                            // A child is deleted when it belongs to this email, isn't in
                            // AttachmentActivityIds, and no image operation references its id.
                            // Example: child 7, AttachmentActivityIds [5], image ids [9] leads to
                            // deleting 7. This runs before the uploads below, so new images are
                            // never removed.
                            if (child.ParentActivityId == outboundEmailActivity.ActivityId &&
                                !(outboundEmail.AttachmentActivityIds ?? Enumerable.Empty<int>()).Any(x => x == child.ActivityId) &&
                                !ImageOperations.Any(x => x.ImageId == child.ActivityId)
                                )
                            {
                                activityProvider.DeleteActivity(child, identity);
                            }
                        }
                    }

                    // The counter advances only for base64 images that parse, so those images get
                    // "001", "002" and so on in their default names, together with the media
                    // subtype.
                    int counter = 1;
                    foreach (var imageOp in ImageOperations)
                    {
                        AttachmentActivityModel attachmentActivity = null;

                        //If ImageId is null, it could possible be a base64 Image
                        if (!imageOp.ImageId.HasValue)
                        {
                            Base64ImageParts imgParts;
                            // Content that can't be parsed is logged, and its operation keeps the
                            // original content.
                            if (Base64ImageParts.TryParse(imageOp.Insert.ImageContent, out imgParts))
                            {
                                byte[] imageBytes = imgParts.GetImageData();
                                long size = imageBytes.Length;

                                string name = string.Format(CultureInfo.InvariantCulture, Resources.DefaultEmailAttachmentName, (counter++).ToString("D3"), imgParts.MediaSubType);
                                // The upload is filed under the email activity; FileSize is the
                                // length of the decoded bytes.
                                attachmentActivity = await attachmentActivityService.UploadAttachment(new AttachmentModel { FileName = name, FileSize = size }, imageBytes, outboundEmailActivity.ActivityId);
                            }
                            else
                            {
                                Log.Error("Inline Base64 Image cannot be parsed! " + imageOp.Insert.ImageContent);
                            }
                        }
                        else
                        {
                            // An image that already has an id is looked up. If it belongs to
                            // another parent or to none, a new attachment activity for the same
                            // file is created under this email. If it already belongs to this
                            // email, attachmentActivity stays null, so the operation is left as is
                            // and the image isn't returned.
                            var existingAttachmentActivity = await attachmentActivityService.GetActivity(imageOp.ImageId.Value) as AttachmentActivityModel;

                            //All attachments have to point to the current EmailActivity ID. 
                            //Update those attachment that were created (through xhr call on the rich text editor) before the OutboundEmailActivity was created.                              
                            if (existingAttachmentActivity != null && existingAttachmentActivity.ParentActivityId != outboundEmailActivity.ActivityId)
                            {
                                var updateAttachmentActivity = new AttachmentActivityModel
                                {
                                    ParentActivityId = outboundEmailActivity.ActivityId,
                                    FileName = existingAttachmentActivity.FileName,
                                    FileId = existingAttachmentActivity.FileId,
                                    FileSize = existingAttachmentActivity.FileSize                                    
                                };

                                attachmentActivity = activityProvider.CreateOrUpdateActivity(updateAttachmentActivity, identity) as AttachmentActivityModel;
                            }
                        }

                        if (attachmentActivity != null)
                        {
                            // Only attachments that received an id are returned and rewritten into
                            // the operation; otherwise the operation keeps its base64 content.
                            if (attachmentActivity.ActivityId.HasValue)
                            {
                                attachmentActivities.Add(attachmentActivity);
                                // Replace the inlineImage attachment value to an Attachment ID
                                imageOp.ImageId = attachmentActivity.ActivityId.Value;
                                imageOp.Insert.ImageContent = string.Empty; // Insert operation will not suppor having imageContent stored during serialization.
                            }
                        }
                        attachmentActivity = null;
                    }

                    // The rewritten delta replaces the body on both models. If SerializeDelta
                    // reports an error, both bodies become the empty string.
                    outboundEmail.Body = SerializeDelta(deltaFormatted);
                    outboundEmailActivity.Body = outboundEmail.Body;
                }
            }
            return attachmentActivities;
        }


        /// <summary>
        /// Processes the email request.
        /// </summary>
        /// <param name="outboundEmail">The outbound email.</param>
        /// <param name="context">The context.</param>
        /// <param name="requestValues">The parent activity identifier.</param>
        /// <returns>
        /// A <see cref="OutboundEmailActivityModel" />.
        /// </returns>
        private async Task<OutboundEmailActivityModel> ProcessEmailActivity(OutboundEmailModel outboundEmail, IOwinContext context, Dictionary<string, string> requestValues)
        {
            // Returns null when outboundEmail is null. Otherwise it resolves To and CC user ids,
            // picks an existing activity to reuse or starts a new one, saves it as a draft, and
            // processes inline images against the saved id. It then saves the activity again with
            // the rewritten body, and links attachment and image activities as children.
            OutboundEmailActivityModel outboundEmailActivity = null;

            var activityProvider = this.GetActivityProvider();

            if (outboundEmail != null)
            {
                var userInfoService = this.PrepareUserInfoService(context);

                var recipientEmails = new Dictionary<string, EmailAddressModel>();

                // This is distinc dictionary used to avoid duplicate GetUserInfo calling.
                var recipientIdsDictionary = new ConcurrentDictionary<string, int>();

                List<int> toIds = null;
                List<int> ccIds = null;
                IEnumerable<AttachmentActivityModel> imageAttachmentModels;
                if (outboundEmail.Recipients != null)
                {

                    // Distinct Email Addresses as initial recipients. 
                    // Relates to a userInfoId but might not have a userInfoId.
                    // Create a list of users without ids of type EmailAddressModel.
                    foreach (var recipient in outboundEmail.Recipients)
                    {
                        // Recipients are deduplicated by exact address, so one address listed as
                        // both To and CC is looked up once.
                        if (!recipientEmails.ContainsKey(recipient.Address))
                        {
                            recipientEmails.Add(recipient.Address, new EmailAddressModel
                            {
                                Address = recipient.Address,
                                Name = recipient.Name
                            });
                        }
                    }

                    // Get UserInfoId for the email address.

                    Parallel.ForEach(recipientEmails, recipient =>
                        {
                            // Lookups run in parallel and block on Result. An address with no user
                            // gets no entry, and so no id below.
                            var recipientUser = userInfoService.GetUserInfo(null, null, recipient.Value).Result;
                            if (recipientUser != null)
                            {
                                // The returned user must have a UserInfoId, because Value is read
                                // unconditionally.
                                recipientIdsDictionary.AddOrUpdate(recipientUser.Email, recipientUser.UserInfoId.Value, (key, oldValue) => recipientUser.UserInfoId.Value);
                             }
                        }
                    );
                    
                    // The snapshot is case-insensitive, so a recipient address matches the user's
                    // stored email regardless of case.
                    Dictionary<string, int> emailDictionary = recipientIdsDictionary.ToDictionary(k => k.Key, k => k.Value, StringComparer.OrdinalIgnoreCase);

                    // Example: To alice (found as 3), To x (not found) and CC bob (found as 8)
                    // give toIds [3] and ccIds [8]. Other recipient types add no ids, and when
                    // Recipients is null both lists stay null.
                    toIds = outboundEmail.Recipients.Where(w => w.RecipientType == RecipientType.To && emailDictionary.ContainsKey(w.Address)).Select(s => emailDictionary[s.Address]).ToList();
                    ccIds = outboundEmail.Recipients.Where(w => w.RecipientType == RecipientType.CC && emailDictionary.ContainsKey(w.Address)).Select(s => emailDictionary[s.Address]).ToList();
                    
                }

                if (outboundEmail.ActivityId != null)
                {
                    // The requested activity is reused only if it sits under the same parent as
                    // the route and isn't "sending"; otherwise a fresh model without an id is
                    // used, so a new activity is created.
                    outboundEmailActivity = activityProvider.GetActivity(outboundEmail.ActivityId.Value) as OutboundEmailActivityModel;

                    if (outboundEmailActivity != null &&
                        (outboundEmailActivity.ParentActivityId != int.Parse(requestValues[ParentActivityIdPlaceholder]) || outboundEmailActivity.Status == "sending"))
                    {
                        outboundEmailActivity = null;
                    }
                }

                if (outboundEmailActivity == null)
                {
                    outboundEmailActivity = new OutboundEmailActivityModel();
                }

                // These fields are overwritten on every call, and the status goes back to "draft"
                // even on a reused activity.
                outboundEmailActivity.RecipientIds = toIds;
                outboundEmailActivity.RecipientCCIds = ccIds;
                outboundEmailActivity.Body = outboundEmail.Body;
                outboundEmailActivity.ParentActivityId = int.Parse(requestValues[ParentActivityIdPlaceholder]);
                outboundEmailActivity.Status = "draft";

                // Check what type of implementation is being used and skip apropriate code paths
                if (FeatureToggles.IsEnabled("EmailLocalAttachments") && outboundEmail.ActivityId != null)
                {
                    // With EmailLocalAttachments on, the stored activity is fetched again and its
                    // id is set on the model when the parent matches and the status isn't
                    // "sending", which are the reuse conditions checked above.
                    var existEmailActivity = activityProvider.GetActivity(outboundEmail.ActivityId.Value) as OutboundEmailActivityModel;

                    if (existEmailActivity.ParentActivityId == outboundEmailActivity.ParentActivityId && existEmailActivity.Status != "sending")
                    {
                        outboundEmailActivity.ActivityId = outboundEmail.ActivityId;
                    }                   
                }

                // Create/Update email activity.
                // At this point we should have the ActivityId
                var requestToken = context.Authentication.User.Identity;

                // Child ids start from the attachment ids sent by the client; ids of image
                // attachments are added after image processing.
                IEnumerable<int> childActivitiesIds = outboundEmail.AttachmentActivityIds ?? Enumerable.Empty<int>();
                // This first save gives a new activity its id, which ProcessBase64Image needs as
                // the parent for uploads and for deciding which children are stale.
                outboundEmailActivity = (OutboundEmailActivityModel)activityProvider.CreateOrUpdateActivity(outboundEmailActivity.ToInternalModel(), requestToken);

                imageAttachmentModels = await ProcessBase64Image(outboundEmailActivity, outboundEmail, requestToken);

                if (!imageAttachmentModels.IsNullOrEmpty())
                {
                    var imageActivityIds = imageAttachmentModels.Select(s => s.ActivityId.Value);
                    // Union removes duplicates: attachments [5, 9] and images [9, 12] give [5, 9,
                    // 12]. Every returned image model has an id, so Value is safe here.
                    childActivitiesIds = childActivitiesIds.Union(imageActivityIds ?? Enumerable.Empty<int>());
                }

                // The second save stores the body that ProcessBase64Image rewrote onto the
                // activity.
                outboundEmailActivity = (OutboundEmailActivityModel)activityProvider.CreateOrUpdateActivity(outboundEmailActivity.ToInternalModel(), requestToken);

                if (childActivitiesIds != null && childActivitiesIds.Count() > 0)
                {
                    // The linked attachments are set on the returned model only; the activity
                    // isn't saved again after this.
                    outboundEmailActivity.ChildActivities = CreateOutboundEmailAttachmentActivity(childActivitiesIds, outboundEmailActivity.ActivityId, requestToken);
                }
            }
            return outboundEmailActivity;
        }

        /// <summary>
        /// Called once the downstream send succeeds. The email must carry an ActivityId, otherwise
        /// ArgumentException is thrown. The latest stored activity is fetched, and if it isn't
        /// already "sending" it is set to "sending" with CreationDate reset to its default and
        /// saved. An activity already in "sending" is returned without saving.
        /// </summary>
        private OutboundEmailActivityModel UpdateEmailActivityStatus(OutboundEmailModel outboundEmail, IOwinContext context)
        {
            if (outboundEmail == null)
            {
                throw new ArgumentNullException("outboundEmail");
            }
            if (!outboundEmail.ActivityId.HasValue)
            {
                throw new ArgumentException("outboundEmail.ActitiyId");
            }

            var activityProvider = this.GetActivityProvider();

            var latestActivityModel = activityProvider.GetActivity(outboundEmail.ActivityId.Value) as OutboundEmailActivityModel;

            if (latestActivityModel.Status != "sending")
            {
                latestActivityModel.Status = "sending";
                latestActivityModel.CreationDate = default(DateTime);
                activityProvider.CreateOrUpdateActivity(latestActivityModel, context.Authentication.User.Identity);
            }

            return latestActivityModel;
        }

        /// <summary>
        /// Serializes the delta with DeltaFormatConverter. Any serialization error makes the whole
        /// result an empty string, never a partial one.
        /// </summary>
        private static string SerializeDelta(DeltaFormat deltaFormatted)
        {
            bool failed = false;
            string serializedInput = Newtonsoft.Json.JsonConvert.SerializeObject(deltaFormatted, new JsonSerializerSettings
            {
                Error = (sender, args) =>
                {
                    // Return an empty string if there was an error.
                    failed = true;
                    // Marking the error as handled stops Json.NET from throwing, so the caller
                    // gets a string instead of an exception.
                    args.ErrorContext.Handled = true;
                },
                Converters = { new DeltaFormatConverter() }
            });

            return failed ? string.Empty : serializedInput;
        }

        #endregion
    }
}
