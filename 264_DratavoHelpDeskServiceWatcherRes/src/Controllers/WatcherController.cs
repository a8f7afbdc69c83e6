/*
 * Exposes watcher records over HTTP under an empty route prefix: lookup by id or by element id and
 * type, creation, and deletion either by id or by a model naming a user and an element. Each
 * action logs, hands the work to the injected IWatcherProvider, and wraps the synchronous result
 * in an already-completed Task, so nothing here awaits. Actions that take a string or model
 * argument reject null first. The class requires the Service/Watcher claim and
 * LicenseStatus.NotRegistered, while the three write actions also declare LicenseStatus.Licensed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Web.Http;
using log4net;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.RestApi.Controllers;
using Dratavo.HelpDesk.Framework.RestApi.Security;
using Dratavo.HelpDesk.Framework.Security;
using Dratavo.HelpDesk.Service.Contracts.Watcher;
using Dratavo.HelpDesk.Service.Watcher.RestApi.Providers;

namespace Dratavo.HelpDesk.Service.Watcher.RestApi.Controllers
{
    /// <summary>
    /// API for Watcher.
    /// </summary>
    [ClaimAuthorize("Service", "Watcher")]
    [LicenseAuthorize(LicenseStatus.NotRegistered)]
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "IDisposable is implemented correctly, this error is (incorrectly) triggered by inheritence")]
    [RoutePrefix("")]
    public class WatcherController : BasicController, IWatcherService
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WatcherController" /> class.
        /// </summary>
        /// <param name="watcherProvider">The watcher provider.</param>
        [ExcludeFromCodeCoverage]
        public WatcherController(IWatcherProvider watcherProvider)
        {
            // The controller keeps no other per-instance state, so all behaviour comes from the
            // provider the container supplies.
            WatcherProvider = watcherProvider;
        }

        /// <summary>
        /// Gets or sets the watcher provider.
        /// </summary>
        /// <value>
        /// The watcher provider.
        /// </value>
        private IWatcherProvider WatcherProvider { get; set; }

        /// <summary>
        /// Gets the watcher.
        /// </summary>
        /// <param name="watcherId">The watcherId.</param>
        /// <returns></returns>
        [HttpGet, Route("{watcherId}")]
        public Task<WatcherModel> GetWatcher(int watcherId)
        {
            Log.TraceBegin();
            Log.DebugFormat("Getting details of watcher {0} to return", watcherId);
            // The provider returns null when no record has the id, and that null is passed through
            // unchanged as the task result.
            var watcher = WatcherProvider.GetWatcher(watcherId);
            Log.TraceEnd();
            return Task.FromResult(watcher);
        }

        /// <summary>
        /// Gets the watchers.
        /// </summary>
        /// <param name="elementId"></param>
        /// <param name="elementType"></param>
        /// <returns></returns>
        [HttpGet, Route("")]
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", Justification = "Required for asynchronous signature")]
        public Task<IEnumerable<WatcherModel>> GetWatchers(string elementId, string elementType)
        {
            Log.TraceBegin();
            // Empty strings are rejected as well as null, and both are reported as
            // ArgumentNullException; the provider repeats the same check.
            if (string.IsNullOrEmpty(elementId)) { throw new ArgumentNullException("elementId"); }

            if (string.IsNullOrEmpty(elementType)) { throw new ArgumentNullException("elementType"); }

            Log.DebugFormat("Getting details of watchers that are in WatchList of Type{0} with id{1} to return", elementType, elementId);
            var watcherList = WatcherProvider.GetWatchers(elementId, elementType);
            Log.TraceEnd();
            return Task.FromResult(watcherList);
        }

        /// <summary>
        /// Adds the watcher.
        /// </summary>
        /// <param name="newWatcher"></param>
        /// <returns></returns>
        [HttpPost, Route("")]
        [LicenseAuthorize(LicenseStatus.Licensed)]
        public Task<WatcherModel> AddWatcher(WatcherModel newWatcher)
        {
            Log.TraceBegin();

            if (null == newWatcher) { throw new ArgumentNullException("newWatcher"); }
            Log.DebugFormat("Add watcher {0} to watchlist for Type: {1} and id: {2}", newWatcher.UserInfoId, newWatcher.ElementType, newWatcher.ElementId);
            // The provider returns the existing record instead of inserting when the same user
            // already watches the same element, so repeating this POST yields the same watcher.
            var watcher = WatcherProvider.AddWatcher(newWatcher);

            Log.TraceEnd();
            return Task.FromResult(watcher);
        }

        /// <summary>
        /// Removes the watcher.
        /// </summary>
        /// <param name="watcherId"></param>
        [HttpDelete, Route("{watcherId}")]
        [LicenseAuthorize(LicenseStatus.Licensed)]
        public Task RemoveWatcher(int watcherId)
        {
            Log.TraceBegin();

            Log.DebugFormat("Remove Watcher by id: {0}", watcherId);
            WatcherProvider.RemoveWatcher(watcherId);

            Log.TraceEnd();
            // Task.FromResult(0) gives a completed Task for this void-style action; the int value
            // is never observed through the non-generic Task.
            return Task.FromResult(0);
        }

        /// <summary>
        /// Removes the watcher.
        /// </summary>
        /// <param name="watcher"></param>
        [HttpDelete, Route("")]
        [LicenseAuthorize(LicenseStatus.Licensed)]
        public Task RemoveWatcher(WatcherModel watcher)
        {
            Log.TraceBegin();
            if (null == watcher) { throw new ArgumentNullException("watcher"); }

            Log.DebugFormat("Remove Watcher by UserInfoId: {0} that is watching type: {1} and id: {2}",
                                            watcher.UserInfoId, watcher.ElementType, watcher.ElementId);
            // Deletes by matching user and element rather than by id: zero matches deletes
            // nothing, and more than one match makes the provider throw InvalidInputException.
            WatcherProvider.RemoveWatcher(watcher);
            Log.TraceEnd();
            return Task.FromResult(0);
        }

        /// <summary>
        /// Static, so one logger is shared by all controller instances; TraceBegin and TraceEnd
        /// bracket each action, but TraceEnd is not reached when an action throws.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(WatcherController));
    }
}
