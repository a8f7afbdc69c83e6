/*
 * Turns a ticket update message into a notification email to the ticket's reporter. HandleMessage
 * first calls GetExtendedTicketEmail, which looks up the reporter and pairs the reporter's email
 * address with a copy of the ticket that also carries the reporter's name; without that pair
 * nothing is sent and the result is ErrorDontRetry. When the "ActivityHistoryOutBoundEmail" toggle
 * is on, the ticket's activity history is fetched and attached, and a failure there only leaves
 * the history out. Before each service call, ApplyToken puts a newly generated token on that
 * service's connection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Web.Http;
using log4net;
using Newtonsoft.Json;
using Dratavo.HelpDesk.Framework.Client.Connection;
using Dratavo.HelpDesk.Framework.Client.Models;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.Messaging;
using Dratavo.HelpDesk.Framework.Messaging.Configuration;
using Dratavo.HelpDesk.Framework.Security;
using Dratavo.HelpDesk.Framework.Security.Clients;
using Dratavo.HelpDesk.Service.Contracts.Activity;
using Dratavo.HelpDesk.Service.Contracts.Email;
using Dratavo.HelpDesk.Service.Contracts.Reporter;
using Dratavo.HelpDesk.Service.Contracts.Ticket;

namespace Dratavo.HelpDesk.Service.Workflow.RestApi.Handlers
{
    /// <summary>
    /// Ticket Update message handler
    /// </summary>
    /// <seealso cref="Dratavo.HelpDesk.Framework.Messaging.IMessageHandler{Dratavo.HelpDesk.Service.Contracts.Ticket.TicketModel}" />
    public class TicketUpdateHandler : WorkflowMessageHandler<TicketModel>
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(TicketUpdateHandler));

        private readonly string _notificationName;

        private bool _disposed;

        /// <summary>
        /// default constructor with all the injections
        /// </summary>
        /// <param name="notificationName">the notification to send</param>
        /// <param name="ticketActivitiesService">the ticket activities service</param>
        /// <param name="reporterService">The reporter service</param>
        /// <param name="emailService">The email service</param>
        /// <param name="tokenGenerator">The token generator needed for creating the necessary tokens for server to server communication</param>
        /// <param name="retryConfig">the retry configuration</param>
        [ExcludeFromCodeCoverage]
        public TicketUpdateHandler(string notificationName, ITicketActivitiesService ticketActivitiesService, IReporterService reporterService,
            IEmailService emailService, ITokenGenerator tokenGenerator, IMessageRetryConfig retryConfig)
            : base(retryConfig)
        {
            // Only the notification name is checked here; a null ReporterService is tolerated and
            // makes GetExtendedTicketEmail return null, so the message ends as ErrorDontRetry.
            if (string.IsNullOrEmpty(notificationName))
            {
                throw new ArgumentNullException("notificationName");
            }

            TicketActivitiesService = ticketActivitiesService;
            ReporterService = reporterService;
            EmailService = emailService;
            TokenGenerator = tokenGenerator;
            _notificationName = notificationName;
        }

        /// <summary>
        /// Gets the ticket activities service.
        /// </summary>
        protected ITicketActivitiesService TicketActivitiesService { get; set; }

        /// <summary>
        /// Gets the reporter service.
        /// </summary>
        protected IReporterService ReporterService { get; set; }

        /// <summary>
        /// Gets the email service.
        /// </summary>
        protected IEmailService EmailService { get; set; }

        /// <summary>
        /// Gets the token generator.
        /// </summary>
        protected ITokenGenerator TokenGenerator { get; set; }

        /// <summary>
        /// Handles the ticket update message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns></returns>
        protected override async Task<ResponseStatus> HandleMessage(TicketModel message)
        {
            Log.TraceBegin();

            // This is the default result. It stays in place when no reporter email is found, and
            // when a send fails with a non-422 RestRequestException or with an
            // HttpResponseException. Other exception types are not caught and propagate to the
            // caller.
            var status = ResponseStatus.ErrorDontRetry;
            var details = await GetExtendedTicketEmail(message);
            if (details != null)
            {
                // Key is the reporter's email address and becomes the single recipient. Value is
                // the extended ticket, which is serialized to JSON as the template's value object.
                var notification = new NotificationEmailModel
                {
                    Recipients = new[] { details.Value.Key },
                    NotificationName = _notificationName,
                    ValueObject = JsonConvert.SerializeObject(details.Value.Value)
                };

                if (FeatureToggles.IsEnabled("ActivityHistoryOutBoundEmail"))
                {
                    // An empty filter collection is passed to GetActivities.
                    var filters = new FilterCollection<ActivityModel>();

                    // ApplyToken sits outside the try block, so an exception from token generation
                    // is not covered by the RestRequestException catch below and escapes
                    // HandleMessage.
                    ApplyToken(TicketActivitiesService);
                    try
                    {
                        var activities = await TicketActivitiesService.GetActivities(message.TicketId, filters, true);
                        notification.Activities = activities;
                    }
                    catch (RestRequestException ex)
                    {
                        // The error is logged and Activities is left unset, so the email is still
                        // sent, just without history.
                        Log.Error("An error occurred while getting Activities - Activity history excluded from email", ex);
                    }
                }

                try
                {
                    // The email service gets its own token right before SendNotification, just as
                    // the activities service did before its call.
                    ApplyToken(EmailService);
                    var result = await EmailService.SendNotification(notification);
                    Log.DebugFormat("Notification email sent. {0}", result);
                    status = ResponseStatus.Done;
                }
                catch (RestRequestException ex)
                {
                    // A 422 response is logged and still reported as Done even though no email
                    // went out, whereas every other REST failure keeps ErrorDontRetry.
                    if (ex.StatusCode == (HttpStatusCode)422)
                    {
                        Log.Error("Email could not be processed because of an unprocessable request error", ex);
                        status = ResponseStatus.Done;
                    }
                    else
                    {
                        Log.Error("Failed to send a notification", ex);
                    }
                }
                catch (HttpResponseException ex)
                {
                    Log.Error("Failed to send a notification", ex);
                }
            }

            Log.TraceEnd();
            return status;
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls a no-op after the first one.
            if (_disposed)
            {
                return;
            }

            // The services are released only on the disposing path. Each one is null-checked
            // because the constructor accepts null services.
            if (disposing)
            {
                if (ReporterService != null)
                {
                    ReporterService.Dispose();
                }

                if (EmailService != null)
                {
                    EmailService.Dispose();
                }
            }
            // The flag is set before base.Dispose, so a second call returns early even if the base
            // class throws.
            _disposed = true;

            base.Dispose(disposing);
        }

        private void ApplyToken(IBasicConnection service)
        {
            // A fresh identity is built on each call, with the same fixed claims every time: the
            // "WorkflowService" role, four Feature claims and the Email and Activity Service
            // claims. As a result, every service is given a token made from identical claims.
            var identity = new ClaimsIdentity(new GenericIdentity("WorkflowService"));
            identity.AddClaim(new Claim(ClaimTypes.Role, "WorkflowService"));
            identity.AddClaim(new Claim("Feature", "CreateTicket"));
            identity.AddClaim(new Claim("Feature", "ViewAnyTicket"));
            identity.AddClaim(new Claim("Feature", "EditAnyTicket"));
            identity.AddClaim(new Claim("Feature", "EditReporter"));
            identity.AddClaim(new Claim("Service", "Email"));
            identity.AddClaim(new Claim("Service", "Activity"));
            var token = TokenGenerator.GenerateHelpDeskToken(identity);
            service.Connection.ApplyToken(token);
        }

        private async Task<KeyValuePair<string, ExtendedTicketModel>?> GetExtendedTicketEmail(TicketModel ticket)
        {
            Log.TraceBegin();
            // The result stays null in three cases: when ReporterService is null, when no reporter
            // is returned, and when the reporter's email is null or empty.
            KeyValuePair<string, ExtendedTicketModel>? pair = null;
            if (ReporterService != null)
            {
                ApplyToken(ReporterService);
                var reporter = await ReporterService.GetReporter(ticket.ReporterId);
                if (reporter != null)
                {
                    // A reporter who has no email address yields null without any log entry. Only
                    // a missing reporter is logged, in the else branch below.
                    if (!string.IsNullOrEmpty(reporter.Email))
                    {
                        // ShallowCopy produces an ExtendedTicketModel from the ticket. Only
                        // ReporterName is added to that copy, and it is taken from the reporter's
                        // FullName.
                        var ticketAndReporter = ticket.ShallowCopy<TicketModel, ExtendedTicketModel>();
                        ticketAndReporter.ReporterName = reporter.FullName;
                        pair = new KeyValuePair<string, ExtendedTicketModel>(reporter.Email, ticketAndReporter);
                    }
                }
                else
                {
                    Log.Info("No matching Reporters found");
                }
            }

            Log.TraceEnd();
            return pair;
        }
    }
}
