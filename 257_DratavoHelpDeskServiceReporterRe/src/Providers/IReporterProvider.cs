/*
 * Declares the contract for a reporter source: create and update reporter records, fetch one by
 * id, or fetch a filtered, searched list.
 */
using System.Collections.Generic;
using Dratavo.HelpDesk.Framework.Client.Models;
using Dratavo.HelpDesk.Service.Contracts.Reporter;

namespace Dratavo.HelpDesk.Service.Reporter.RestApi.Providers
{
    public interface IReporterProvider
    {
        bool SupportsHelpDeskSecurity { get; set; }
        ReporterModel CreateReporter(NewReporterModel newReporter);
        ReporterModel UpdateReporter(ReporterModel updatedReporter);
        /// <summary>
        /// Takes ids to include and exclude, a filter, search text, a max count and flags for
        /// external and saved reporters; implementations decide how these combine.
        /// </summary>
        IEnumerable<ReporterModel> GetReporters(IEnumerable<int> reporterIds, FilterCollection<ReporterModel> filter, string searchText,
            IEnumerable<int> excludeIds, int max, ReporterGroupConfig reporterGroupConfig, bool searchExternal, bool includeSavedReporters);        
        ReporterModel GetReporter(int id);
    }
}
