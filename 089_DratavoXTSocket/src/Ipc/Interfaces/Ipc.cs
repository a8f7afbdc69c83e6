using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Dratavo.XTSocket.Error.Base;
using Dratavo.XTSocket.Ipc.Models;
using Microsoft.Extensions.Logging;

namespace Dratavo.XTSocket.Ipc.Interfaces
{
    /// <summary>
    /// Interface for inter-process communication with XT Socket Service Providers (XST).
    /// </summary>
    public interface Ipc
    {
        /// <summary>
        /// Check if connection is still valid
        /// </summary>
        /// <returns>true if connection is still valid</returns>
        bool IsConnected();

        /// <summary>
        /// Disconnect the connection
        /// </summary>
        /// <exception cref="XTSException">Error Disconnecting connection</exception>
        bool Disconnect();

        /// <summary>
        ///     Tells the XTS to return the service provider schema
        /// </summary>
        /// <returns>The schema for this service</returns>
        XTSResponse GetSchema();
        /// <summary>
        /// Async form of GetSchema; the cancellation token aborts the wait for the reply.
        /// </summary>
        Task<XTSResponse> GetSchemaAsync(CancellationToken cancellationToken = default);

        /// <summary>
        ///     Initializes the service with the given parameter definition. See schema json for validation parameters.
        /// </summary>
        /// <param name="parameters">The UI definition for this connection</param>
        /// <returns>If the connection was initialized the return value is true, otherwise false.</returns>
        XTSResponse Init(JObject parameters);
        /// <summary>
        /// Parameters are checked against the schema json, so fetch the schema before building
        /// them.
        /// </summary>
        Task<XTSResponse> InitAsync(JObject parameters, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets the response containing the program's most recent value for each attribute.
        /// </summary>
        XTSResponse GetInfo(List<Request> attributes);
        /// <summary>
        /// Async form of GetInfo; it returns the most recent value for each attribute requested.
        /// </summary>
        Task<XTSResponse> GetInfoAsync(List<Request> attributes, CancellationToken cancellationToken = default);

        /// <summary>
        /// Request data from multiple XST Service Providers in a single batch call.
        /// </summary>
        /// <param name="requests">List of requests to send to service providers</param>
        /// <param name="cancellationToken">CancellationToken</param>
        /// <returns>A Dictionary of callback ids and the response</returns>
        Dictionary<string, XTSResponse> RequestData(List<Request> requests);
        /// <summary>
        /// The keys of the returned dictionary are callback ids, one for each request in the batch.
        /// </summary>
        Task<Dictionary<string, XTSResponse>> RequestDataAsync(List<Request> requests, CancellationToken cancellationToken = default);

        /// <summary>
        /// Register Event listener with keys to enable eventing
        /// </summary>
        /// <param name="callback">Callback to receive events that were subscribed to</param>
        /// <param name="keys">The events to subscribe to eg. foo/*, fii</param>
        /// <remarks>
        /// Callbacks via XTSockListener.OnEvent(from, XTSResponse) and OnMessage(from, XTSResponse).
        /// </remarks>
        XTSResponse RegisterXtsListener(XTSockListener callback, List<string> keys = null);
        /// <summary>
        /// A null key list is allowed; events and messages come back through the listener's OnEvent
        /// and OnMessage.
        /// </summary>
        Task<XTSResponse> RegisterXtsListenerAsync(XTSockListener callback, List<string> keys = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Sends a message to the XTS Data Provider.
        /// Note that you can only communicate with iOS, if the receiver is not in the background.
        /// In this case no message will be delivered.
        /// </summary>
        /// <param name="content">The content to send as payload</param>
        XTSResponse SendMessage(string content);
        /// <summary>
        /// Messages to an iOS receiver running in the background are not delivered.
        /// </summary>
        Task<XTSResponse> SendMessageAsync(string content, CancellationToken cancellationToken = default);

        /// <summary>
        /// Unregister the XTS event listener.
        /// </summary>
        XTSResponse UnregisterXtsListener();
        /// <summary>
        /// Async form of UnregisterXtsListener; after it returns, no further events reach the
        /// listener.
        /// </summary>
        Task<XTSResponse> UnregisterXtsListenerAsync(CancellationToken cancellationToken = default);

        /// <summary>
        ///     Determines if the XTS connection and the schema validation is activated.
        /// </summary>
        /// <returns>True if schema validation is enabled, otherwise false.</returns>
        XTSResponse IsValidationEnabled();
        /// <summary>
        /// Reports whether schema validation is on for this connection.
        /// </summary>
        Task<XTSResponse> IsValidationEnabledAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets the current installed version of the XTS Client SDK
        /// Version is in X.Y.Z format (e.g. 1.0.0)
        /// </summary>
        XTSResponse GetSocketVersion();
        /// <summary>
        /// Async form of GetSocketVersion, which returns the version as an XTSResponse.
        /// </summary>
        Task<XTSResponse> GetSocketVersionAsync(CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// Callbacks can arrive at any time after registration, so implementations should return
    /// quickly.
    /// </summary>
    public interface XTSockListener
    {
        /// <summary>Method that will be called whenever a event arrives for a subscription</summary>
        /// <param name="from">Origin of the event that arrived (like the service provider name, or plugin name) plus {@literal EventProtocol.SEPARATOR}
        /// plus the event key eg. abc:def/events/ghi</param>
        /// <param name="data">The data associated with this event</param>
        void OnEvent(string from, XTSResponse data);

        /// <summary>Method that will be called whenever a event arrives</summary>
        /// <param name="from">Origin of the event that arrived (like the service provider name, or plugin name) plus {@literal EventProtocol.SEPARATOR}
        /// plus the event key eg. abc:def/events/ghi</param>
        /// <param name="message">The content associated with this event</param>
        void OnMessage(string from, XTSResponse message);

        /// <summary>
        /// Called when an XT Socket Data Provider is stopped
        /// </summary>
        /// <param name="packageName">The package id of the XT Socket Data Provider</param>
        void OnDisconnected(string packageName);
    }
}
