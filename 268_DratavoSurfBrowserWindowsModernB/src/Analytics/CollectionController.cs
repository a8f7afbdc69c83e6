/*
 * Ties web analytics to the transform feature framework by starting the injected message queue
 * when the feature starts and stopping it when the feature stops. Logging accompanies each of
 * these two transitions.
 */
using System;
using System.Collections.Generic;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Analytics.Services.Interfaces;
using Dratavo.SurfBrowser.WindowsModern.Logging;
using Dratavo.XTSocket.Ipc.Models;
using Dratavo.XTSocket.Transform.Interfaces;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Analytics
{
    /// <summary>
    /// Collection Controller to handle transform features
    /// </summary>
    internal sealed class CollectionController : IFeature
    {
        private readonly ITraceLogger _logger;
        private readonly IMessageQueue _messageQueue;

        /// <summary>
        /// Both dependencies are required; passing null for either throws ArgumentNullException.
        /// </summary>
        public CollectionController(IMessageQueue messageQueue, ITraceLogger logger)
        {
            _messageQueue = messageQueue ?? throw new ArgumentNullException(nameof(messageQueue));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public override object GetData(Request request)
        {
            throw new NotImplementedException();
        }

        public override void OnPostGetData()
        {
            throw new NotImplementedException();
        }

        public override void OnPreGetData()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The features list is not read, so any start request starts the queue.
        /// </summary>
        public override void StartEvent(List<string> features)
        {
            _logger.Info("Started sending web analytics events.");
            _messageQueue.Start();
        }

        /// <summary>
        /// As with StartEvent, the features list is ignored and the whole queue is stopped.
        /// </summary>
        public override void StopEvent(List<string> features)
        {
            _logger.Info("Stopped sending web analytics events");
            _messageQueue.Stop();
        }
    }
}
