/*
 * Implements watcher lookup, creation and removal on top of an IWatcherDataProvider, converting
 * WatcherData rows to WatcherModel with the model extensions. Lookups turn a missing row into null
 * or an empty list rather than an error. Adding is idempotent per user and element: it first
 * searches for an existing match and returns it, and it recovers from a concurrent insert by
 * re-reading after a duplicate-key SqlException. Removal works either by id directly or by
 * locating the single row for a user and element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Service.Contracts.Watcher;
using Dratavo.HelpDesk.Service.Watcher.Database.Interface;
using Dratavo.HelpDesk.Service.Watcher.RestApi.Models;

namespace Dratavo.HelpDesk.Service.Watcher.RestApi.Providers
{
    /// <summary>
    /// find watchers
    /// </summary>
    public class DefaultWatcherProvider : IWatcherProvider
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultWatcherProvider"/> class.
        /// </summary>
        /// <param name="dataProvider">The data provider.</param>
        public DefaultWatcherProvider(IWatcherDataProvider dataProvider)
        {
            DataProvider = dataProvider;
        }

        /// <summary>
        /// Gets or sets the data provider.
        /// </summary>
        /// <value>
        /// The data provider.
        /// </value>
        private IWatcherDataProvider DataProvider { get; set; }

        /// <summary>
        /// Gets the watcher.
        /// </summary>
        /// <param name="watcherId"></param>
        /// <returns></returns>
        public WatcherModel GetWatcher(int watcherId)
        {
            Log.TraceBegin();

            WatcherModel watcher = null;
            var data = DataProvider.Get(watcherId);
            if (null != data)
            {
                watcher = data.ToModel();
                Log.DebugFormat("Got watcher {0}: ElementType-{1}, ElementId-{2}", watcherId, data.ElementType, data.ElementId);
            }

            Log.TraceEnd();
            return watcher;
        }

        /// <summary>
        /// Gets the watchers.
        /// </summary>
        /// <param name="elementId"></param>
        /// <param name="elementType"></param>
        /// <returns></returns>
        public IEnumerable<WatcherModel> GetWatchers(string elementId, string elementType)
        {
            Log.TraceBegin();

            if (string.IsNullOrEmpty(elementId)) { throw new ArgumentNullException("elementId"); }

            if (string.IsNullOrEmpty(elementType)) { throw new ArgumentNullException("elementType"); }

            var watchers = new List<WatcherModel>();

            // A null result from the data layer is treated like no matches, so callers get a list,
            // possibly empty.
            var data = DataProvider.GetByElementIdElementType(elementId, elementType);
            if (null != data)
            {
                foreach (var watcher in data)
                {
                    watchers.Add(watcher.ToModel());
                }
            }

            Log.TraceEnd();
            return watchers;
        }

        /// <summary>
        /// Adds the watcher.
        /// </summary>
        /// <param name="newWatcher">The new watcher.</param>
        /// <returns></returns>
        public WatcherModel AddWatcher(WatcherModel newWatcher)
        {
            Log.TraceBegin();

            if (null == newWatcher) { throw new ArgumentNullException("newWatcher"); }

            IEnumerable<WatcherData> watcherData;
            WatcherModel watcherModel = null;
            try
            {
                watcherData = DataProvider.GetByUserInfoIdElementIdElementType(newWatcher.UserInfoId, newWatcher.ElementId, newWatcher.ElementType);
                // No existing watcher for this user, element id and element type, so a new row is
                // inserted.
                if (watcherData.IsNullOrEmpty())
                {
                    var data = newWatcher.ToData();

                    DataProvider.Insert(data);

                    // Reads the row back using the WatcherId held in data after Insert, so the
                    // returned model is what the store holds rather than the request.
                    watcherModel = DataProvider.Get(data.WatcherId).ToModel();
                    Log.DebugFormat("Added watcher, id={0} userInfoId={1}", data.WatcherId, newWatcher.UserInfoId);
                }
                else
                {
                    // An existing match is returned instead of inserting a duplicate; Single
                    // throws InvalidOperationException if more than one row matches.
                    watcherModel = watcherData.Single().ToModel();
                }
            }
            // ReSharper disable once CatchClauseOnlyRethrows
            catch (System.Data.SqlClient.SqlException e)
            {
                // 2601 is SQL Server's duplicate-key error on a unique index: another request
                // inserted the same watcher between the lookup and the Insert, so the stored row
                // is fetched and returned instead, and any other SQL error is rethrown.
                if (e.Number == 2601)
                {
                    watcherData = DataProvider.GetByUserInfoIdElementIdElementType(newWatcher.UserInfoId, newWatcher.ElementId, newWatcher.ElementType);
                    watcherModel = watcherData.Single().ToModel();
                }
                else
                {
                    throw;
                }
            }
            Log.TraceEnd();
            return watcherModel;
        }

        /// <summary>
        /// Removes the watcher.
        /// </summary>
        /// <param name="watcherId"></param>
        public void RemoveWatcher(int watcherId)
        {
            Log.TraceBegin();

            // Deletes without a prior lookup, unlike the model overload, and logs afterwards, so
            // the debug line only appears if Delete did not throw.
            DataProvider.Delete(watcherId);
            Log.DebugFormat("Delete watcher, id={0}", watcherId);

            Log.TraceEnd();
        }

        /// <summary>
        /// Removes the watcher.
        /// </summary>
        /// <param name="watcher"></param>
        public void RemoveWatcher(WatcherModel watcher)
        {
            Log.TraceBegin();

            if (null == watcher) { throw new ArgumentNullException("watcher"); }

            var data = DataProvider.GetByUserInfoIdElementIdElementType(watcher.UserInfoId, watcher.ElementId, watcher.ElementType);
            // Exactly one match is deleted by its id; several matches throw InvalidInputException
            // with nothing deleted; no match returns silently.
            if (1 == data.Count)
            {
                DataProvider.Delete(data.Single().WatcherId);
            }
            else if (1 < data.Count)
            {
                throw new InvalidInputException();
            }
            // else watcher not found

            Log.TraceEnd();
        }

        /// <summary>
        /// Static logger shared by all instances; the provider itself holds only the data provider
        /// reference.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(DefaultWatcherProvider));
    }
}
