/*
 * OWIN middleware that forwards a ticket's activity requests to the activity service, rewriting
 * routes from a ticket id to that ticket's activity id. ValidateRequest runs the base checks
 * first, then the license check for the request's operation, then loads the ticket through a
 * per-user ticket provider. If the ticket has no activity yet, it creates one and stores the new
 * id on the ticket before the request is forwarded. After a successful non-read response,
 * ProcessResponse touches the ticket's update date. GetOperation classifies each request as Read,
 * Attachment or Update, and both the license and ticket checks depend on that result.
 */
using Microsoft.Owin;
using Newtonsoft.Json;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.SelfHost.Configuration;
using Dratavo.HelpDesk.Framework.SelfHost.Middleware;
using Dratavo.HelpDesk.Framework.SelfHost.Swagger;
using Dratavo.HelpDesk.Framework.Security;
using Dratavo.HelpDesk.Framework.Security.Clients;
using Dratavo.HelpDesk.Framework.Security.Models;
using Dratavo.HelpDesk.Service.Contracts.Activity;
using Dratavo.HelpDesk.Service.Contracts.Ticket;
using Dratavo.HelpDesk.Service.Ticket.RestApi.Providers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Dratavo.HelpDesk.Service.Ticket.RestApi.Middleware
{
    public class TicketActivitiesAdapter : ServiceAdapterMiddleware
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TicketActivitiesAdapter"/> class.
        /// </summary>
        /// <param name="next">The next middleware.</param>
        /// <param name="ticketServiceConfig">The ticket service configuration.</param>
        /// <param name="getActivityRestApiConnection">The activity rest API connection.</param>
        /// <param name="getActivityServiceClient">The activity service client.</param>
        /// <param name="getTicketProvider">The ticket provider.</param>
        /// <param name="getLicenseDetails">The license details.</param>
        /// <param name="oauthAudience">The oauth audience.</param>
        /// <param name="tokenDurationInSeconds">The token duration in seconds.</param>
        public TicketActivitiesAdapter(OwinMiddleware next, ServiceConfigSection ticketServiceConfig, Func<IRestApiConnection> getActivityRestApiConnection, Func<IActivityService> getActivityServiceClient, Func<ClaimsPrincipal, ITicketProvider> getTicketProvider, Func<LicenseDetails> getLicenseDetails, JwtAudience oauthAudience, int? tokenDurationInSeconds)
            : base(next, ticketServiceConfig, getActivityRestApiConnection, null, true, oauthAudience, tokenDurationInSeconds, "Activity")
        {
            GetTicketProvider = getTicketProvider;
            GetActivityServiceClient = getActivityServiceClient;
            GetLicenseDetails = getLicenseDetails;

            // EndPoint is a comma-separated list and empty entries are dropped, so
            // "tickets,incidents" yields two mappings. Each mapping carries the route templates
            // "{ticketId}/activities" and "{ticketActivityId}/activities".
            foreach (string item in HostServiceConfig.EndPoint.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                Mappings.Add(new ServiceAdapterMapping(item, "{ticketId}/activities", "{ticketActivityId}/activities", true, null, null, true));
            }
        }

        /// <summary>
        /// These names match the tokens in the route templates above and are the keys
        /// ValidateRequest and ProcessResponse use in requestValues.
        /// </summary>
        private const string TicketIdPlaceholder = "ticketId";
        private const string TicketActivityIdPlaceholder = "ticketActivityId";

        /// <summary>
        /// Built per request from the authenticated user, so ticket lookups and updates are made on
        /// that user's behalf.
        /// </summary>
        private Func<ClaimsPrincipal, ITicketProvider> GetTicketProvider { get; set; }

        private Func<IActivityService> GetActivityServiceClient { get; set; }

        private Func<LicenseDetails> GetLicenseDetails { get; set; }

        /// <summary>
        /// Exposes the activity service's "/{id}/activities" routes, including sub-routes, in this
        /// service's Swagger document under the same path, fetched through the activity connection.
        /// </summary>
        public static SwaggerServiceAdapter GetSwaggerAdapter(Func<IRestApiConnection> getActivityRestApiConnection)
        {
            return new SwaggerServiceAdapter()
            {
                Name = "TicketActivitesAdapter",
                GetConnection = getActivityRestApiConnection,
                RemoveVendorExtension = true,
                Mappings = new[]
                {
                    new SwaggerServiceAdapterMapping
                    {
                        Name = "TicketActivities",
                        SourcePath = "/{id}/activities",
                        DestinationPath = "/{id}/activities",
                        MapSubRoutes = true
                    }
                }
            };
        }

        /// <summary>
        /// Validates request.
        /// </summary>
        /// <param name="context">The owin context.</param>
        /// <param name="requestMapping">The service adapter mapping.</param>
        /// <param name="requestValues">The request values.</param>
        /// <returns>The error response, or null when the request is valid.</returns>
        /// <exception cref="System.ArgumentNullException">The context cannot be null.
        /// or
        /// The request values cannot be null.</exception>
        protected override HttpResponseMessage ValidateRequest(IOwinContext context, ServiceAdapterMapping requestMapping, Dictionary<string, string> requestValues)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            if (requestValues == null)
            {
                throw new ArgumentNullException("requestValues");
            }

            // The base validation result wins; license and ticket checks run only when it returned
            // null.
            HttpResponseMessage responseMessage = base.ValidateRequest(context, requestMapping, requestValues);

            if (responseMessage != null)
            {
                return responseMessage;
            }

            var operation = GetOperation(context);
            var licenseDetails = GetLicenseDetails();
            // An unlicensed caller gets 403 with a JSON body before any ticket lookup is
            // attempted.
            if (!CheckLicense(operation, licenseDetails))
            {
                // A missing license object is reported as Unlicensed, e.g. {"error":"License is
                // Unlicensed"}.
                var content = JsonConvert.SerializeObject(new { error = "License is " + (licenseDetails?.Status ?? LicenseStatus.Unlicensed).ToString() });
                return new HttpResponseMessage() { StatusCode = HttpStatusCode.Forbidden, Content = new StringContent(content, System.Text.Encoding.UTF8, "application/json") };
            }

            string ticketId;

            // Requests whose route has no ticketId skip the ticket checks entirely and are treated
            // as valid.
            if (requestValues.TryGetValue(TicketIdPlaceholder, out ticketId))
            {
                var provider = GetTicketProvider(context.Authentication.User);
                TicketModel ticket = null;

                try
                {
                    // The provider receives the operation so it can refuse access per operation; a
                    // SecurityException becomes 403, while a null result becomes 404 below.
                    ticket = provider.GetTicket(ticketId, operation);
                }
                catch (System.Security.SecurityException)
                {
                    return new HttpResponseMessage(HttpStatusCode.Forbidden);
                }

                if (ticket == null)
                {
                    return new HttpResponseMessage(HttpStatusCode.NotFound);
                }

                // When the Groups toggle is on, the ticket's group id is passed on as an extra
                // route value.
                if (FeatureToggles.IsEnabled("Groups"))
                {
                    requestValues.Add("groupId", ticket.GroupId.ToString(CultureInfo.InvariantCulture));
                }

                // An ActivityId of zero or less means the ticket has no activity yet.
                if (ticket.ActivityId > 0)
                {
                    requestValues.Add(TicketActivityIdPlaceholder, ticket.ActivityId.ToString(CultureInfo.InvariantCulture));
                }
                else
                {
                    try
                    {
                        // The activity is created first and its id is then saved on the ticket, so
                        // later requests for this ticket take the branch above and reuse it.
                        int newActivityId = CreateTicketActivity(context, ticket.TicketId);
                        provider.UpdateTicketActivity(ticketId, newActivityId);
                        requestValues.Add(TicketActivityIdPlaceholder, newActivityId.ToString(CultureInfo.InvariantCulture));
                    }
                    catch (AggregateException e)
                    {
                        // Flatten unwraps nested aggregates. Only a RestRequestException with 403
                        // is turned into a Forbidden response; anything else is rethrown with its
                        // stack intact.
                        var restException = e.Flatten().InnerExceptions.OfType<RestRequestException>().FirstOrDefault();
                        if (restException != null && restException.StatusCode == HttpStatusCode.Forbidden)
                        {
                            return new HttpResponseMessage(HttpStatusCode.Forbidden);
                        }

                        throw;
                    }
                }
            }

            // Null tells the base class the request is valid and may be forwarded.
            return null;
        }

        /// <summary>
        /// Processes the response.
        /// </summary>
        /// <param name="context">The owin context.</param>
        /// <param name="incomingResponse">The incoming response.</param>
        /// <param name="requestMapping">The request mapping.</param>
        /// <param name="requestValues">The request values.</param>
        /// <returns>The task processing the response.</returns>
        protected override async Task ProcessResponse(IOwinContext context, HttpResponseMessage incomingResponse, ServiceAdapterMapping requestMapping, Dictionary<string, string> requestValues)
        {
            var operation = GetOperation(context);
            // Read requests and failed responses leave the ticket untouched; only successful
            // changes refresh its update date.
            if (operation != Operation.Read && incomingResponse.IsSuccessStatusCode)
            {
                var provider = GetTicketProvider(context.Authentication.User);
                // Expects ticketId in requestValues; the indexer throws KeyNotFoundException
                // otherwise. The update runs before delegating to the base response handling.
                var ticket = provider.GetIncidentTicketData(requestValues[TicketIdPlaceholder], true, operation);
                provider.SetTicketUpdateDate(ticket);
            }

            await base.ProcessResponse(context, incomingResponse, requestMapping, requestValues);
        }

        private static Operation GetOperation(IOwinContext context)
        {
            // This initial value is always replaced, because every branch below assigns an
            // operation.
            var operation = Operation.None;

            // The checks run in order and the first match wins. Any GET is a read regardless of
            // path.
            if (string.Equals(context.Request.Method, HttpMethod.Get.Method, StringComparison.OrdinalIgnoreCase))
            {
                operation = Operation.Read;
            }
            else if (context.Request.Uri.AbsolutePath.ToUpper(CultureInfo.InvariantCulture).Contains("/CREATEDOWNLOAD"))
            {
                operation = Operation.Read;
            }
            else if (IsUploadAttachmentRequest(context))
            {
                operation = Operation.Attachment;
            }
            else if (IsCreateActivityRequest(context))
            {
                // Creating an activity whose ActivityType is exactly "note" (a case-sensitive
                // match) needs only Attachment rights. Other types, or a body that cannot be
                // parsed, count as Update.
                var activity = GetActivityFromContext(context);
                if (activity != null && activity.ActivityType == "note")
                {
                    operation = Operation.Attachment;
                }
                else
                {
                    operation = Operation.Update;
                }
            }
            else
            {
                // PUT, DELETE and any other POST fall through to Update, which needs a full
                // license.
                operation = Operation.Update;
            }

            return operation;
        }

        private static ActivityModel GetActivityFromContext(IOwinContext context)
        {
            // The body is rewound, or buffered into a seekable MemoryStream that replaces
            // Request.Body, so it can be read here and still be available to later processing.
            if (context.Request.Body.CanSeek)
            {
                context.Request.Body.Seek(0, SeekOrigin.Begin);
            }
            else
            {
                MemoryStream memoryStream = new MemoryStream();
                context.Request.Body.CopyTo(memoryStream);
                memoryStream.Seek(0, SeekOrigin.Begin);
                context.Request.Body = memoryStream;
            }

            string json = context.Request.Body.ReadStreamAsString();
            ActivityModel result = null;
            try
            {
                result = JsonConvert.DeserializeObject<ActivityModel>(json);
            }
            catch (JsonReaderException)
            {
            }

            return result;
        }

        private static bool IsCreateActivityRequest(IOwinContext context)
        {
            // Both "/activities" and "/activities/" endings match, compared without regard to
            // case.
            return string.Equals(context.Request.Method, HttpMethod.Post.Method, StringComparison.OrdinalIgnoreCase) && 
                (context.Request.Uri.AbsolutePath.EndsWith("/activities", StringComparison.OrdinalIgnoreCase) || 
                context.Request.Uri.AbsolutePath.EndsWith("/activities/", StringComparison.OrdinalIgnoreCase));
        }

        private static bool IsUploadAttachmentRequest(IOwinContext context)
        {
            return string.Equals(context.Request.Method, HttpMethod.Post.Method, StringComparison.OrdinalIgnoreCase) &&
                (context.Request.Uri.AbsolutePath.EndsWith("/activities/attachments/upload", StringComparison.OrdinalIgnoreCase) ||
                context.Request.Uri.AbsolutePath.EndsWith("/activities/attachments/upload/", StringComparison.OrdinalIgnoreCase));
        }

        private static bool CheckLicense(Operation operation, LicenseDetails licenseDetails)
        {
            // Reads need at least Limited and every other operation needs Licensed, compared by
            // enum order. For example, Limited with Update gives Limited < Licensed, so the check
            // fails.
            var expectedLicenseStatus = operation == Operation.Read ? LicenseStatus.Limited : LicenseStatus.Licensed;
            // A null licenseDetails always fails the check.
            return !(licenseDetails == null || licenseDetails.Status < expectedLicenseStatus);
        }

        private int CreateTicketActivity(IOwinContext context, string ticketId)
        {
            var client = GetActivityServiceClient();

            // The token comes from the caller's identity, so the activity is created as the
            // requesting user and a 403 from the activity service reflects that user's rights.
            var token = GetRequestToken(context.Authentication.User.Identity);

            client.Connection.ApplyToken(token);

            // Only TicketId is set on the new activity.
            var activity = new TicketActivityModel()
            {
                TicketId = ticketId
            };

            // .Result blocks until the call completes. ActivityId.Value throws
            // InvalidOperationException if the service returns no id.
            return client.CreateActivity(activity)
                .Result.ActivityId.Value;
        }
    }
}
