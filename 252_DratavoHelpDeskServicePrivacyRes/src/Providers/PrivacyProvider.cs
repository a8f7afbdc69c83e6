/*
 * Anonymizes a user or purges a ticket across the local service clients the factory creates. Each
 * request fans out as concurrent tasks, and their results are folded into one ResultModel. Each
 * client gets a fresh token with a Privacy service claim just before it is called, and the ticket
 * service is handled outside the loop. The user info service supplies the anonymous account and
 * deletes the user's own record only once every replacement succeeds. A purge reaches the ticket
 * service only if every other service purged first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Dratavo.HelpDesk.Framework.Client.Connection;
using Dratavo.HelpDesk.Framework.Client.Models;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.Security;
using Dratavo.HelpDesk.Framework.Security.Clients;
using Dratavo.HelpDesk.Service.Client;
using Dratavo.HelpDesk.Service.Contracts.Activity;
using Dratavo.HelpDesk.Service.Contracts.Mock;
using Dratavo.HelpDesk.Service.Contracts.Privacy;
using Dratavo.HelpDesk.Service.Contracts.Ticket;
using Dratavo.HelpDesk.Service.Contracts.UserInfo;
using log4net;

namespace Dratavo.HelpDesk.Service.Privacy.RestApi.Providers
{
    public class PrivacyProvider : IPrivacyProvider
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(PrivacyProvider));
        /// <summary>
        /// The ticket and user info clients first receive a token with a UserInfo service claim for
        /// the caller's identity; the ticket client's token is overwritten with a Privacy one
        /// before each ticket call below.
        /// </summary>
        public PrivacyProvider(IServiceClientFactory serviceServiceFactory, ITokenGenerator tokenGenerator, ClaimsIdentity identity)
        {
            ServiceClientFactory = serviceServiceFactory;
            Clients = ServiceClientFactory.CreateAllServiceClient();

            TokenGenerator = tokenGenerator;
            Identity = identity;

            TicketServiceClient = ServiceClientFactory.CreateServiceClient<ITicketService>();
            
            UserInfoServiceClient = ServiceClientFactory.CreateServiceClient<IUserInfoService>();
            var token = TokenGenerator.GenerateHelpDeskToken(Identity, new Claim("Service", "UserInfo"));
            TicketServiceClient.Connection.ApplyToken(token);
            UserInfoServiceClient.Connection.ApplyToken(token);
        }

        public ITokenGenerator TokenGenerator { get; set; }
        public ClaimsIdentity Identity { get; set; }
        public IServiceClientFactory ServiceClientFactory { get; private set; }
        public ITicketService TicketServiceClient { get; private set; }
        public IActivityService ActivityServiceClient { get; private set; }
        public IUserInfoService UserInfoServiceClient { get; private set; }

        public ICollection<IBasicConnection> Clients { get; private set; }

        public async Task<ResultModel> AnonymizeUser(int userId)
        {
            Log.TraceBegin();

            Log.Info("Start anonymize user in Priavcy Service provider");
            // The id of this account replaces the user's id in every other service.
            var anonymizeUser = await UserInfoServiceClient.GetAnonymousUser();
            var reasons = new List<string>();
            var tasks = new List<Task<ResultModel>>();
            var result = new ResultModel { Success = true, Reasons = reasons };

            // Without an anonymous account nothing is replaced, so a failure is set, the record
            // is kept and the missing account is reported in the reasons.
            if (anonymizeUser.UserInfoId != null)
            {
                // Only local services take part; each ReplaceUser call starts at once and is
                // awaited after the loop, so the services work in parallel.
                foreach (var client in Clients)
                {
                    if (client.IsLocalService)
                    {
                        var type = client.GetType();
                        // A runtime type name containing "Ticket" (case-sensitive) is skipped
                        // because the ticket client is called on its own below, which keeps it
                        // from being called twice; mocks are skipped as well.
                        if (!type.Name.Contains("Ticket")
                            && !(client is IMockService)
                            && !(client is IPrivacyService) //avoid replacing user in privacy sevice
                            && !(client is IUserInfoService))//user info service contains the anonymize user, cannot replace user)
                        {
                            Log.Debug("Anonymize user in " + type.Name);
                            ApplyPrivacyServiceToken(client);
                            tasks.Add(client.ReplaceUser(userId, anonymizeUser.UserInfoId.Value));
                        }
                    }
                }

                //ticket services run last
                ApplyPrivacyServiceToken(TicketServiceClient);
                // This call starts after all the others have started, not after they finish, so it
                // still runs alongside them.
                tasks.Add(TicketServiceClient.ReplaceUser(userId, anonymizeUser.UserInfoId.Value));

                // Results are read in start order. A failure marks the whole result failed, and
                // reasons from successful calls are kept too. For example, one failure with reason
                // X and one success with reason Y give Success false, both reasons, and no
                // deletion below.
                foreach (var task in tasks)
                {
                    var replaceResult = await task;
                    if (!replaceResult.Success)
                    {
                        result.Success = false;
                        reasons.AddRange(replaceResult.Reasons);
                    }
                    else if (replaceResult.Reasons != null && replaceResult.Reasons.Any())
                    {
                        reasons.AddRange(replaceResult.Reasons);
                    }
                }
            }
            else
            {
                result.Success = false;
                reasons.Add("No Anonymize User record found.");
            }

            // The user info record is deleted only after every service has swapped in the
            // anonymous account, so any failed replacement leaves the record in place.
            if (result.Success)
            {
                Log.Debug("Anonymize user in Ticket Service and delete user info");
                try
                {
                    // Only a RestRequestException is caught here; any other exception propagates
                    // to the controller, which turns it into a failed result.
                    await UserInfoServiceClient.DeleteUserInfo(userId);
                }
                catch (RestRequestException ex)
                {
                    result.Success = false;
                    reasons.Add(ex.Message);
                    Log.Error("Failed to delete User Info", ex);
                }
            }
            Log.TraceEnd();

            return result;
        }

        /// <summary>
        /// Fulfils the basic privacy contract for the privacy service itself: it changes nothing
        /// and reports success with no reasons.
        /// </summary>
        public Task<ResultModel> ReplaceUser(int fromUserId, int toUserId)
        {
            Log.TraceBegin();
            Log.Info("Unsupported Privacy Provider for the privacy service. No operation is done.");
            Log.TraceEnd();

            return Task.FromResult(new ResultModel { Success = true });
        }

        public async Task<ResultModel> PurgeTicket(string ticketId)
        {
            Log.TraceBegin();

            Log.Info("Start purge ticket in Priavcy Service provider");
            var reasons = new List<string>();
            var result = new ResultModel { Success = true, Reasons = reasons };
            var tasks = new List<Task<ResultModel>>();

            // Same fan-out as anonymizing, except that the user info service is included here.
            foreach (var client in Clients)
            {
                if (client.IsLocalService)
                {
                    var type = client.GetType();
                    if (!type.Name.Contains("Ticket")
                        && !(client is IMockService)
                        && !(client is IPrivacyService)) //avoid purging ticket in privacy sevice
                    {
                        Log.Debug("Purge Ticket in " + type.Name);
                        ApplyPrivacyServiceToken(client);
                        tasks.Add(client.PurgeTicket(ticketId));
                    }
                }
            }

            // Only failures contribute reasons; reasons from successful purges are dropped, unlike
            // the anonymize path.
            foreach (var task in tasks)
            {
                var purgeResult = await task;
                if (!purgeResult.Success)
                {
                    result.Success = false;
                    reasons.AddRange(purgeResult.Reasons);
                }
            }

            // The ticket is purged last and only when every other service succeeded, so on any
            // failure the ticket stays and the collected reasons are returned.
            if (result.Success)
            {
                Log.Debug("Purge Ticket in Ticket Service");
                ApplyPrivacyServiceToken(TicketServiceClient);
                // The ticket service's result replaces the aggregate outright; nothing is lost,
                // because reaching this line means no reasons were collected.
                result = await TicketServiceClient.PurgeTicket(ticketId);
            }

            Log.TraceEnd();
            return result;
        }

        /// <summary>
        /// Generates a new token on each call from the stored identity with a Privacy service
        /// claim, overwriting whatever token the client connection held.
        /// </summary>
        private void ApplyPrivacyServiceToken(IBasicConnection client)
        {
            var token = TokenGenerator.GenerateHelpDeskToken(Identity, new Claim("Service", "Privacy"));
            client.Connection.ApplyToken(token);
        }

    }
}
