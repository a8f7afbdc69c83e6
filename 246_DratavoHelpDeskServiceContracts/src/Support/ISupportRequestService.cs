/*
 * Client contract for the support request lifecycle: submitting, fetching, searching, accepting,
 * assigning, cancelling, resolving and deleting requests addressed by Guid, plus reading the
 * service configuration.
 */
using System;
using System.Threading.Tasks;
using Dratavo.HelpDesk.Framework.Client.Connection;
using Dratavo.HelpDesk.Framework.Client.Models;
using Dratavo.HelpDesk.Service.Contracts.Account;
using Dratavo.HelpDesk.Service.Contracts.Search;

namespace Dratavo.HelpDesk.Service.Contracts.Support
{
    public interface ISupportRequestService : IBasicConnection
    {
        Task<SupportRequestModel> SubmitAsync(SubmitSupportRequestModel submitModel);
        Task<SupportRequestModel> GetAsync(Guid id);
        /// <summary>
        /// Filter, order, take and skip are optional and default to null, and status is a plain
        /// string rather than an enum.
        /// </summary>
        Task<SearchResult<SupportRequestModel>> SearchAsync(string status, FilterCollection<SupportRequestModel> filter = null, SortOrderCollection<SupportRequestModel> order = null, int? take = null, int? skip = null);
        Task DeleteAsync(Guid id);
        Task<SupportRequestModel> AcceptAsync(Guid id);
        Task AssignToUserAsync(Guid supportId, Guid assignToUserId);
        Task CancelAsync(Guid id);
        Task ResolveAsync(Guid id);
        Task<SupportServiceConfig> GetConfigAsync();
    }
}
