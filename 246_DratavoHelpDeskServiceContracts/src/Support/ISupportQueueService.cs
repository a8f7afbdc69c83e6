/*
 * GetByGroupAsync fetches one queue and takes no group argument. The service also lists active
 * queues and applies an UpdateSupportQueueModel, returning the updated queue.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.HelpDesk.Framework.Client.Connection;

namespace Dratavo.HelpDesk.Service.Contracts.Support
{
    public interface ISupportQueueService : IBasicConnection
    {
        Task<SupportQueueModel> GetByGroupAsync();
        Task<IEnumerable<SupportQueueModel>> GetActiveQueuesAsync();
        Task<SupportQueueModel> UpdateQueueAsync(UpdateSupportQueueModel queue);
    }
}
