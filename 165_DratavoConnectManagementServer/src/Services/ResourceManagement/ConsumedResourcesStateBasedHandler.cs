/*
 * Wraps a callback and one state object so that, when the base handler disposes, the callback runs
 * with that state. The state's text also serves as the handler's information string.
 */
using System;
using System.Reflection;

namespace Dratavo.Connect.ManagementServer.Services.ResourceManagement
{
    internal class ConsumedResourcesStateBasedHandler : ConsumedResourcesHandlerBase
    {
        private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        private bool disposed;

        private Action<object> disposeHandler;

        /// <summary>
        /// Arbitrary object that is to be passed into the disposeHandler
        /// </summary>
        private object state;

        public ConsumedResourcesStateBasedHandler(
            Action<object> disposeHandler,
            object state) =>
            (this.disposeHandler, this.state) =
            (disposeHandler, state);

        /// <summary>
        /// With no state this yields "-", otherwise it yields the state's own ToString result.
        /// </summary>
        protected override string Information => state == null
            ? "-"
            : state.ToString();

        protected override void ProcessDisposing()
        {
            if (disposeHandler == null)
                return;
            disposeHandler(state);
            // Clearing the handler after a completed call makes later calls return early, so a
            // finished callback is not repeated.
            disposeHandler = null;
        }
    }
}
