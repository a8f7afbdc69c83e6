namespace Dratavo.HelpDesk.Service.Contracts.History
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Dratavo.HelpDesk.Framework.Client.Connection;
    using Dratavo.HelpDesk.Framework.Client.Models;

    /// <summary>
    /// The history service: the recorded changes of elements.
    /// </summary>
    public interface IHistoryService : IBasicConnection
    {
        Task<IEnumerable<HistoricEventModel>> GetHistory(FilterCollection<HistoricEventModel> filter = null);
    }
}
