using System.Collections.Generic;
using Dratavo.HelpDesk.Service.Contracts.Watcher;

namespace Dratavo.HelpDesk.Service.Watcher.RestApi.Providers
{
    /// <summary>
    /// Watchers of elements, read from and stored in the watcher database.
    /// </summary>
    public interface IWatcherProvider
    {
        WatcherModel GetWatcher(int watcherId);

        IEnumerable<WatcherModel> GetWatchers(string elementId, string elementType);

        WatcherModel AddWatcher(WatcherModel newWatcher);

        void RemoveWatcher(int watcherId);

        void RemoveWatcher(WatcherModel watcher);
    }
}
