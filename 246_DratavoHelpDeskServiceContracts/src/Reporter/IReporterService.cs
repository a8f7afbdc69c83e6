namespace Dratavo.HelpDesk.Service.Contracts.Reporter
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Dratavo.HelpDesk.Framework.Client.Connection;
    using Dratavo.HelpDesk.Framework.Client.Models;

    /// <summary>
    /// The reporter service: the end users who report tickets.
    /// </summary>
    public interface IReporterService : IBasicConnection, System.IDisposable
    {
        /// <param name="possibleBillable">Include the reporters already saved (those tickets can be billed to).</param>
        Task<IEnumerable<ReporterModel>> GetReporters(IEnumerable<int> reporterIds = null, FilterCollection<ReporterModel> filter = null, string searchText = null,
            IEnumerable<int> excludeIds = null, int? take = null, bool? searchExternal = null, bool? possibleBillable = null);

        Task<ReporterModel> GetReporter(int id);

        Task<ReporterModel> CreateReporter(NewReporterModel requestParameters);

        Task<ReporterModel> UpdateReporter(int id, ReporterModel requestParameters);
    }
}
