using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.HelpDesk.Framework.Client.Models;
using Dratavo.HelpDesk.Framework.RestApi.Providers;
using Dratavo.HelpDesk.Service.Watcher.Database.Interface;

namespace Dratavo.HelpDesk.Service.Watcher.RestApi.Providers
{
    /// <summary>
    /// Hands a user's watch list over to another user and removes the watchers of a purged ticket.
    /// </summary>
    public class WatcherPrivacyProvider : IBasicPrivacyProvider
    {
        private const string TicketElementType = "ticket";

        public WatcherPrivacyProvider(IWatcherDataProvider dataProvider)
        {
            DataProvider = dataProvider;
        }

        private IWatcherDataProvider DataProvider { get; set; }

        public Task<ResultModel> ReplaceUser(int fromUserId, int toUserId)
        {
            var reasons = new List<string>();
            // Replacing a user with itself touches nothing. The list is built in full before the
            // loop, so the loop never reads rows it is deleting or updating.
            var watchers = fromUserId == toUserId ? new List<WatcherData>() : DataProvider.GetByUserInfoId(fromUserId).ToList();
            foreach (var watcher in watchers)
            {
                // The other user may already watch the element: one watch is enough.
                if (DataProvider.GetByUserInfoIdElementIdElementType(toUserId, watcher.ElementId, watcher.ElementType).Any())
                {
                    DataProvider.Delete(watcher.WatcherId);
                    continue;
                }
                watcher.UserInfoId = toUserId;
                DataProvider.Update(watcher, WatcherDataColumns.None);
            }
            // An empty list, including the same-user case, still reports success, with a reason.
            if (watchers.Count == 0)
            {
                reasons.Add("Watcher Privacy: No DB record found so no operation is done.");
            }
            return Task.FromResult(new ResultModel { Success = true, Reasons = reasons });
        }

        public Task<ResultModel> PurgeTicket(string ticketId)
        {
            // Only watchers whose element type is "ticket" and whose element id matches are
            // removed. Finding none still reports success.
            foreach (var watcher in DataProvider.GetByElementIdElementType(ticketId, TicketElementType))
            {
                DataProvider.Delete(watcher.WatcherId);
            }
            return Task.FromResult(new ResultModel { Success = true });
        }
    }
}
