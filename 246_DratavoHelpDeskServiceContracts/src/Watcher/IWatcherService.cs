namespace Dratavo.HelpDesk.Service.Contracts.Watcher
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Dratavo.HelpDesk.Framework.Client.Connection;

    /// <summary>
    /// The watcher service: who watches which element.
    /// </summary>
    public interface IWatcherService : IBasicConnection
    {
        /// <summary>
        /// A watcher is fetched and removed by its int id, but listed by element id and element
        /// type, which are both strings.
        /// </summary>
        Task<WatcherModel> GetWatcher(int watcherId);

        Task<IEnumerable<WatcherModel>> GetWatchers(string elementId, string elementType);

        Task<WatcherModel> AddWatcher(WatcherModel newWatcher);

        Task RemoveWatcher(int watcherId);

        /// <summary>
        /// This overload takes the whole model instead of the id.
        /// </summary>
        Task RemoveWatcher(WatcherModel watcher);
    }
}
