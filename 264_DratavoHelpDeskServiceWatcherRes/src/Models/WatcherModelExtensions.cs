/*
 * Copies watcher fields between the database record type WatcherData and the API type
 * WatcherModel, and the provider uses both directions; both methods throw ArgumentNullException on
 * null input.
 */
using System;
using Dratavo.HelpDesk.Service.Contracts.Watcher;
using Dratavo.HelpDesk.Service.Watcher.Database.Interface;

namespace Dratavo.HelpDesk.Service.Watcher.RestApi.Models
{
    /// <summary>
    /// convert between models
    /// </summary>
    public static class WatcherModelExtensions
    {
        /// <summary>
        /// Converts to model.
        /// </summary>
        /// <param name="watcher"></param>
        /// <returns></returns>
        public static WatcherModel ToModel(this WatcherData watcher)
        {
            if (null == watcher) { throw new ArgumentNullException("watcher"); }
            return new WatcherModel
            {
                WatcherId = watcher.WatcherId,
                UserInfoId = watcher.UserInfoId,
                ElementId = watcher.ElementId,
                ElementType = watcher.ElementType
            };
        }

        /// <summary>
        /// Converts to data.
        /// </summary>
        /// <param name="watcher"></param>
        /// <returns></returns>
        public static WatcherData ToData(this WatcherModel watcher)
        {
            if (null == watcher) { throw new ArgumentNullException("watcher"); }
            var data = new WatcherData
            {
                UserInfoId = watcher.UserInfoId,
                ElementId = watcher.ElementId,
                ElementType = watcher.ElementType
            };
            // WatcherId is nullable on the model, so a new watcher with no id leaves
            // data.WatcherId untouched, while an existing id such as 7 is copied across.
            if (watcher.WatcherId.HasValue) { data.WatcherId = watcher.WatcherId.Value; }
            return data;
        }
    }
}
