/*
 * Records an inbound email on a help desk ticket as activities. It adds the message's group id as
 * claims on the injected identity, builds a token from it and applies that token to the user info
 * service. It then looks up the sender and the recipient user ids in parallel. It finds a ticket
 * by the email subject, or creates a draft ticket, and records the email and its attachments as
 * activities on it before opening a newly created draft. A forbidden REST response ends with an
 * unrecoverable failure status, and any other exception propagates to the caller.
 */
namespace Dratavo.HelpDesk.Service.Workflow.RestApi.Handlers
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Net;
    using System.Security.Claims;
    using System.Threading.Tasks;
    using Framework.Core;
    using Framework.Messaging;
    using Framework.Security;
    using Framework.Security.Clients;
    using log4net;
    using Service.Contracts.Activity;
    using Service.Contracts.Email;
    using Service.Contracts.Ticket;
    using Service.Contracts.UserInfo;

    using Framework.Task;
    using Properties;

    public class EmailReceivedHandler : WorkflowMessageHandler<InboundEmailModel>
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(EmailReceivedHandler));
        /// <summary>
        /// Set by the first Dispose call so that later calls return at once.
        /// </summary>
        private bool _disposed;

        public EmailReceivedHandler(Providers.ITicketProvider ticketProvider, Providers.IActivityProvider activityProvider,
            Framework.Messaging.Configuration.IMessageRetryConfig retryConfig, IUserInfoService userInfoService,
            ITokenGenerator tokenGenerator, ISafeTaskRunner taskRunner, ClaimsIdentity identity) : base(retryConfig)
        {
            TicketProvider = ticketProvider;
            ActivityProvider = activityProvider;
            UserInfoService = userInfoService;
            TokenGenerator = tokenGenerator;
            Identity = identity;
            TaskRunner = taskRunner;
        }

        protected Providers.ITicketProvider TicketProvider { get; set; }

        protected Providers.IActivityProvider ActivityProvider { get; set; }

        protected IUserInfoService UserInfoService { get; set; }

        protected ITokenGenerator TokenGenerator { get; set; }

        protected ClaimsIdentity Identity { get; set; }

        protected ISafeTaskRunner TaskRunner { get; set; }

        /// <summary>
        /// Returns Success unless a forbidden RestRequestException is caught; every other failure
        /// is rethrown rather than turned into a status.
        /// </summary>
        protected override async Task<ResponseStatus> HandleMessage(InboundEmailModel message)
        {
            Log.TraceBegin();
            Log.InfoFormat("Received message of inbound email activity from sender: {0}", message.Sender.Address);
            var status = ResponseStatus.Success;
            try
            { 
                // Both claims carry the message's group id and go onto the injected identity
                // instance, which is the one the token generator receives next.
                var groupClaim = new Claim("RequestGroupId", message.GroupId.ToString());
                Identity.AddClaim(groupClaim);

                groupClaim = new Claim("GroupId", message.GroupId.ToString());
                Identity.AddClaim(groupClaim);

                var token = TokenGenerator.GenerateHelpDeskToken(Identity);

                // The token is applied before the parallel lookups below because both of them call
                // the user info service.
                UserInfoService.Connection.ApplyToken(token);
                var userInfo = new UserInfoModel();
                // Case-insensitive, so addresses that differ only in letter case collapse into one
                // lookup; the 0 values are placeholders that LookupRecipientsIds replaces with
                // user ids.
                var emailDictionary = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                IList<int> recipientIds = null;
                IList<int> recipientCcIds = null;
                
                // Both lookups block on Task.Result, and Parallel.Invoke wraps exceptions from its
                // actions, so their failures arrive as AggregateException and are handled by the
                // first catch below.
                Parallel.Invoke(
                    () => 
                    {
                        // Replaces the placeholder above; this sender record is the acting user
                        // for every later ticket and activity call.
                        userInfo = UserInfoService.GetUserInfo(null, null, message.Sender).Result;
                        // Don't wait until the refresh is done
                        TaskRunner.RunAsync(UserInfoService.RefreshCacheAsync(userInfo.UserInfoId.Value));
                    },
                    () => 
                    {
                        if (message.Recipients != null)
                        {
                            foreach (var userEmail in message.Recipients)
                            {
                                if (!emailDictionary.ContainsKey(userEmail.Address))
                                {
                                    emailDictionary.Add(userEmail.Address, 0);
                                }
                            }
                            // This can become null when the WatchList toggle is off, which leaves
                            // recipientIds and recipientCcIds null below.
                            emailDictionary = LookupRecipientsIds(emailDictionary);
                        }
                    }
                );
      
                if (message.Recipients != null && emailDictionary != null)
                {
                    recipientIds =
                        message.Recipients.Where(w => w.RecipientType == RecipientType.To && emailDictionary.ContainsKey(w.Address))
                            .Select(s => emailDictionary[s.Address]).ToList();

                    recipientCcIds = message.Recipients.Where(w => w.RecipientType == RecipientType.CC && emailDictionary.ContainsKey(w.Address))
                           .Select(s => emailDictionary[s.Address]).ToList();
                }
                
                TicketModel ticket = null;

                // A blank subject skips the lookup, so such an email always starts a new ticket.
                if (!string.IsNullOrWhiteSpace(message.Subject))
                {
                    ticket = await TicketProvider.GetTicketByEmailSubject(message.Subject, userInfo);
                }
           
                var newTicket = false; 
                string ticketId;
                string inboundEmailStatus;

                if (ticket != null)
                {
                    inboundEmailStatus = "existing-ticket";
                    ticketId = ticket.TicketId;
                }
                else
                {
                    // The status string passed to the activity provider marks whether this email
                    // created the ticket.
                    inboundEmailStatus = "new-ticket";

                    var draftTicket = BuildDraftTicketFromInboundEmail(message, userInfo.UserInfoId.Value);
                    var createdTicket = await TicketProvider.CreateDraftTicket(draftTicket, userInfo);
                    ticketId = createdTicket.TicketId;
                    newTicket = true;
                }

                // With the toggle on, attachment activities are created first and then linked as
                // children of the inbound email activity; with it off, attachments are added
                // afterwards, using the inbound activity itself.
                if (FeatureToggles.IsEnabled("InboundEmailInlineAttachments"))
                {
                    // Starts empty so the Any check below is false when the message has no
                    // attachments.
                    IEnumerable<AttachmentActivityModel> attachementActivities = new List<AttachmentActivityModel>();

                    if(!message.Attachments.IsNullOrEmpty())
                    {
                        attachementActivities = await ActivityProvider.CreateAttachmentActivities(message, userInfo);
                    }

                    var inboundActivity = await ActivityProvider.CreateInboundEmailActivity(ticketId, message,
                      inboundEmailStatus, recipientIds, recipientCcIds, userInfo);

                    if (attachementActivities.Any())
                    {
                        await ActivityProvider.AddChildActivities(inboundActivity.ActivityId.Value, attachementActivities);
                    }
                 }
                else
                {
                    var inboundActivity = await ActivityProvider.CreateInboundEmailActivity(ticketId, message,
                        inboundEmailStatus, recipientIds, recipientCcIds, userInfo);

                    if (!message.Attachments.IsNullOrEmpty())
                    {
                        await ActivityProvider.AddAttachmentActivities(inboundActivity, message, userInfo);
                    }
                }

                // A created ticket leaves draft state only after its activities are recorded; if
                // an earlier step throws, it stays a draft.
                if (newTicket)
                {
                    await TicketProvider.CreateOpenTicketFromDraft(ticketId, userInfo);
                }
            }
            catch (AggregateException e)
            {
                // Flatten unwraps nested aggregates so that a forbidden RestRequestException from
                // a parallel lookup or a Result call is found; any other aggregate is rethrown
                // unchanged.
                var restRequestException = e.Flatten().InnerExceptions.OfType<RestRequestException>().FirstOrDefault();

                if (restRequestException != null && restRequestException.StatusCode == HttpStatusCode.Forbidden)
                {
                    Log.Error("Email could not be processed because of a forbidden request");
                    // The forbidden case is returned as a status instead of being thrown.
                    status = ResponseStatus.UnrecoverableFailure;
                }
                else
                {
                    throw;
                }
            }
            catch (RestRequestException restRequestException)
            {
                if (restRequestException.StatusCode == HttpStatusCode.Forbidden)
                {
                    Log.Error("Email could not be processed because of a forbidden request");
                    status = ResponseStatus.UnrecoverableFailure;
                }
                else
                {
                    throw; // Allow to be retried as this the exception may not be a recoverable exception
                }
            }
            
            Log.TraceEnd();
            return status;
        }
     
        /// <summary>
        /// The ticket provider is disposed only when the first call has disposing true; the base
        /// dispose runs once.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing && TicketProvider != null)
            {
                TicketProvider.Dispose();
            }

            _disposed = true;

            base.Dispose(disposing);
        }

        /// <summary>
        /// The title is the subject, or for a blank subject the DefaultSubject resource formatted
        /// with the sender address; the reporter is the sender's user id.
        /// </summary>
        private static DraftTicketModel BuildDraftTicketFromInboundEmail(InboundEmailModel inboundEmail, int userId)
        {
            Log.TraceBegin();

            var ticket = new DraftTicketModel
            {
                Title = string.IsNullOrWhiteSpace(inboundEmail.Subject)
                    ? string.Format(CultureInfo.InvariantCulture, Resources.DefaultSubject, inboundEmail.Sender.Address)
                    : inboundEmail.Subject,
                ReportedMethod = "email",
                ReporterId = userId
            };

            // The title is passed through Truncate with a limit of 100.
            ticket.Title = ticket.Title.Truncate(100);

            DraftTicketModel result = ticket;

            Log.TraceEnd();

            return result;
        }
        /// <summary>
        /// Returns null when the WatchList toggle is off or the input is null. Otherwise it returns
        /// a case-insensitive map from each found user's email to that user's id; addresses with no
        /// matching user are dropped.
        /// </summary>
        private Dictionary<string, int> LookupRecipientsIds(Dictionary<string, int> recipients)
        {
            ConcurrentDictionary<string, int> recipientIds = null;
            Dictionary<string, int> result = null;

            if (FeatureToggles.IsEnabled("WatchList") && recipients != null)
            {
                recipientIds = new ConcurrentDictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                // The lookups run in parallel, hence the concurrent dictionary. The key is the
                // email returned by the user service, not the input address, so two addresses for
                // one user store that user's id once.
                Parallel.ForEach(recipients, recipient =>
                {
                    var recipientUser = UserInfoService.GetUserInfo(null, null, new EmailAddressModel { Address = recipient.Key }).Result;
                    if (recipientUser != null)
                    {
                        recipientIds.AddOrUpdate(recipientUser.Email, (int)recipientUser.UserInfoId,
                            (key, oldValue) => (int)recipientUser.UserInfoId);
                    }
                });

                // Copied into an ordinary dictionary with the same case-insensitive comparer so
                // the caller's ContainsKey checks ignore case.
                result = recipientIds.ToDictionary(k => k.Key, k => k.Value, StringComparer.OrdinalIgnoreCase);
            }

            return result;
        }
    }
}
