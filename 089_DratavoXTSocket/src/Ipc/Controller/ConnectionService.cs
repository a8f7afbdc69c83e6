/*
 * Serves the requests that connected consumer processes send over IPC and wraps each outcome in an
 * XTSResponse built by the error handler. Every handler except GetMetadata first runs a caller
 * check and then hands the work to the subscription, data-collector, request-handler or feature
 * component. The check passes at once for connection ids already held in the consumer dictionary;
 * otherwise the calling process must have a trusted certificate. ConnectAck adds the consumer, so
 * later calls on that connection skip the certificate lookup, and DisconnectAck unsubscribes and
 * removes it again. Feature callbacks run on the thread pool, and their exceptions are logged.
 */
using Dratavo.XTSocket.Common.Interfaces;
using Dratavo.XTSocket.Common.Models;
using Dratavo.XTSocket.Common.Utils;
using Dratavo.XTSocket.Error.Authentication;
using Dratavo.XTSocket.Features.IpcService.Models;
using Dratavo.XTSocket.Ipc.Enums;
using Dratavo.XTSocket.Ipc.Interfaces;
using Dratavo.XTSocket.Ipc.Models;
using Dratavo.XTSocket.Ipc.Transport.RpcLayer.Interfaces;
using Dratavo.XTSocket.Ipc.Utils;
using Dratavo.XTSocket.Transform.Collectors.Factories.Interfaces;
using Dratavo.XTSocket.Transform.Controllers;
using Dratavo.XTSocket.Transform.Interfaces;
using Dratavo.XTSocket.Transform.Schema;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dratavo.XTSocket.Ipc.Controller
{
    /// <summary>
    /// Every handler returns an already completed task: the work runs synchronously on the calling
    /// thread, except the feature callbacks handed to Task.Run.
    /// </summary>
    internal class ConnectionService : IRequest.IRequestServer, IAcknowledgementHandler
    {
        private readonly XtsApplication xtsApp;
        private readonly IDataCollectorController dcController;
        private readonly ISubscriptionController subscriptionController;
        private readonly IInfoCollectorFactory infoCollectorFactory;
        private readonly ISchemaCollectorFactory schemaCollectorFactory;
        private readonly IFeature iFeature;
        private readonly IConsumersDictionary consumers;
        private readonly IAuthController authController;
        private readonly IRequestHandler requestHandler;
        private readonly ErrorHandler errorHandler;
        private readonly SchemaBuilder schemaBuilder;
        private readonly ILogger<ConnectionService> logger;

        public ConnectionService(XtsApplication xtsApp, IDataCollectorController dcController,
            ISubscriptionController subscriptionController, IInfoCollectorFactory infoCollectorFactory,
            ISchemaCollectorFactory schemaCollectorFactory, IFeature iFeature, IConsumersDictionary consumers, IAuthController authController,
            IRequestHandler requestHandler, ErrorHandler errorHandler, SchemaBuilder schemaBuilder,
            ILogger<ConnectionService>? logger = null)
        {
            this.xtsApp = xtsApp;
            this.dcController = dcController;
            this.subscriptionController = subscriptionController;
            this.infoCollectorFactory = infoCollectorFactory;
            this.schemaCollectorFactory = schemaCollectorFactory;
            this.iFeature = iFeature;
            this.consumers = consumers;
            this.authController = authController;
            this.requestHandler = requestHandler;
            this.errorHandler = errorHandler;
            this.schemaBuilder = schemaBuilder;
            // With no logger supplied, a null logger is used, so the logging calls below never
            // need a null check.
            this.logger = logger ?? NullLogger<ConnectionService>.Instance;
            // Runs once per instance, so any schema is set on the application as soon as the
            // service is constructed.
            ProcessSchema();
        }

        /// <summary>
        /// Send acknowledgement to SemTrax that data collection xt-socket library is ready.
        /// </summary>
        public Task<XTSResponse> ConnectAck(Consumer consumer)
        {
            logger.LogDebug("ConnectAck");

            return Task.FromResult(errorHandler.HandleError(RequestType.ConnectAck.ToString(), delegate ()
            {
                // The check runs inside the delegate so that a rejected caller becomes the error
                // of the returned response; RequestData depends on this to detect a failed check.
                ThrowExceptionIfCallNotFromDratavo(consumer.connectionData);

                string name = consumer.connectionData.processData?.name ?? "Unknown";
                // The callback is not awaited, so the acknowledgement does not wait for the
                // feature's handler, and the callback may run before or after the consumer is
                // added below.
                Task.Run(() => TryInvokingOnConnection(name));
                logger.LogDebug("{Name} added", name);
                // From here on, this connection id passes the caller check without another
                // certificate lookup.
                consumers.Add(consumer);
                return null;
            }));
        }

        public Task<XTSResponse> GetSchema(Consumer consumer)
        {
            logger.LogDebug("GetSchema");

            var response = errorHandler.HandleError(RequestType.GetSchema.ToString(), delegate ()
            {
                ThrowExceptionIfCallNotFromDratavo(consumer.connectionData);

                // The schema collector runs through the data-collector controller, and its result
                // becomes the response value.
                return dcController.Execute(schemaCollectorFactory.Create());
            });

            logger.LogDebug("sending: {value}", response.value);

            return Task.FromResult(response);
        }

        /// <summary>
        /// Function allows SemTrax to subscribe to specific values.
        /// </summary>
        /// <param name="values">The list of resource paths for subscription</param>
        public Task<XTSResponse> Subscribe(List<string> values, Consumer consumer)
        {
            logger.LogDebug("Subscribe");

            return Task.FromResult(errorHandler.HandleError(RequestType.Subscribe.ToString(), delegate ()
            {
                ThrowExceptionIfCallNotFromDratavo(consumer.connectionData);

                // An empty list means "drop every subscription of this connection";
                // UnregisterCallback relies on this path.
                if (values.Count > 0)
                {
                    subscriptionController.Subscribe(consumer.connectionData.connectionId, values);
                }
                else
                {
                    subscriptionController.Unsubscribe(consumer.connectionData.connectionId);
                }
                return null;
            }));
        }

        /// <summary>
        /// Return Information who is not subscribed to or requested
        /// </summary>
        public Task<XTSResponse> GetInfo(List<Request> attributes, Consumer consumer)
        {
            logger.LogDebug("GetInfo");

            var response = errorHandler.HandleError(RequestType.GetInfo.ToString(), delegate ()
            {
                ThrowExceptionIfCallNotFromDratavo(consumer.connectionData);

                return dcController.Execute(infoCollectorFactory.Create(attributes));
            });


            // A failed collection is returned unchanged, and the merge step below is skipped.
            if (response.status != (int)XtsResponseStatus.success)
                return Task.FromResult(response);

            // Parse JSON object
            return Task.FromResult(errorHandler.HandleError(RequestType.GetInfo.ToString(), delegate ()
            {
                // The merge runs in its own HandleError call, so it is separate from the
                // collection step, and its string result becomes the new response value.
                JObject json = GetJsonInfo(response!, attributes);

                // parse and convert to string so that response.value will be string
                // should not be converted in provider
                return json.ToString();
            }));
        }

        /// <summary>
        /// Sends response to any request
        /// </summary>
        public Task<XTSResponse> RequestData(List<Request> requests, Consumer consumer)
        {
            logger.LogDebug("RequestData");

            var signatureCheckResponse = errorHandler.HandleError(RequestType.RequestData.ToString(), delegate ()
            {
                ThrowExceptionIfCallNotFromDratavo(consumer.connectionData);

                // do nothing, we just need to check if this call is from DRATAVO
                return null;
            });

            // The outer response always has a null error; failures are reported per key inside the
            // serialized dictionary. For example, if the check fails for requests with keys "a"
            // and "b", the value is {"a": err, "b": err}, where both entries are the same
            // signature-error response.
            var responses = signatureCheckResponse.error != null
                ? GetSignatureErrorResponses(signatureCheckResponse, requests)
                : requestHandler.ProcessRequests(requests);

            return Task.FromResult(new XTSResponse(RequestType.RequestData.ToString(), JsonConvert.SerializeObject(responses), null));
        }

        public Task<XTSResponse> SendMessage(string content, Consumer consumer)
        {
            logger.LogDebug("SendMessage");

            return Task.FromResult(errorHandler.HandleError(RequestType.Message.ToString(), delegate ()
            {
                ThrowExceptionIfCallNotFromDratavo(consumer.connectionData);

                string name = consumer.connectionData.processData?.name ?? "Unknown";
                Task.Run(() => TryInvokingOnMessageReceived(name, content));

                return null;
            }));
        }

        public Task<XTSResponse> UnregisterCallback(Consumer consumer)
        {
            logger.LogDebug("UnregisterCallback");

            // Unregistering is a Subscribe call with an empty list, so it goes through the same
            // caller check and ends in Unsubscribe.
            return Subscribe(new List<string>(), consumer);
        }

        public Task<XTSResponse> Init(JObject parameters, Consumer consumer)
        {
            logger.LogDebug("Init");

            return Task.FromResult(errorHandler.HandleError(RequestType.Init.ToString(), delegate ()
            {
                ThrowExceptionIfCallNotFromDratavo(consumer.connectionData);

                // Whatever Init returns is sent as its ToString text.
                return iFeature.Init(parameters).ToString();
            }));
        }

        public Task<XTSResponse> IsValidationEnabled(Consumer consumer)
        {
            logger.LogDebug("IsValidationEnabled");

            return Task.FromResult(errorHandler.HandleError(RequestType.IsValidationEnabled.ToString(), delegate ()
            {
                ThrowExceptionIfCallNotFromDratavo(consumer.connectionData);

                // The value sent is EnableDataValidation, serialized as a JSON boolean.
                return JsonConvert.SerializeObject(xtsApp.EnableDataValidation);
            }));
        }

        public Task<XTSResponse> GetSocketVersion(Consumer consumer)
        {
            logger.LogDebug("GetSocketVersion");

            return Task.FromResult(errorHandler.HandleError(RequestType.GetSocketVersion.ToString(), delegate ()
            {
                ThrowExceptionIfCallNotFromDratavo(consumer.connectionData);

                return JsonConvert.SerializeObject(typeof(ConnectionService).Assembly.GetName().Version!.ToString());
            }));
        }

        public Task<XTSResponse> GetMetadata(Consumer consumer)
        {
            logger.LogDebug("GetMetaData");

            // No caller check runs here, so any caller receives the metadata.
            return Task.FromResult(errorHandler.HandleError(RequestType.GetMetadata.ToString(), delegate ()
            {
                return JsonConvert.SerializeObject(new Metadata(xtsApp.SocketInfo));
            }));
        }

        public void DisconnectAck(Consumer consumer)
        {
            // The name is resolved outside the delegate, so the log line can name the process even
            // when the check below rejects it.
            string name = consumer.connectionData.processData?.name ?? "Unknown";

            logger.LogDebug("{Name} has disconnected", name);

            // This is a notification with no reply, so the response from HandleError is discarded.
            errorHandler.HandleError(RequestType.DisconnectAck.ToString(), delegate ()
            {
                ThrowExceptionIfCallNotFromDratavo(consumer.connectionData);

                // After this, the same connection id no longer counts as registered, and any later
                // call must pass the certificate check again.
                subscriptionController.Unsubscribe(consumer.connectionData.connectionId);
                consumers.Remove(consumer.connectionData.connectionId);

                Task.Run(() => TryInvokingOnDisconnection(name));

                return null;
            });
        }

        private void ThrowExceptionIfCallNotFromDratavo(ConnectionData connectionData)
        {
            // Connections that are already registered skip the signature check.
            if (consumers.Contains(connectionData.connectionId))
                return;

            // verify if this is from DRATAVO or not
            //signature check
            var processData = connectionData.processData;


            // A missing processData is treated the same as an untrusted certificate and rejected.
            if (processData != null && authController.HasTrustedDratavoCertificate(processData.processId))
            {
                logger.LogDebug("{name} has valid signature", processData.name);
            }
            else
            {
                logger.LogDebug("{name} has Invalid signature", processData?.name ?? "Unknown");
                throw new SignatureMismatchException(connectionData.processData?.name ?? "Unknown", Common.Error.XTSStatus.security);
            }
        }

        private JObject GetJsonInfo(XTSResponse response, List<Request> attributes)
        {
            // A null value starts an empty object. If no attributes were given, the collected
            // object is returned as it is.
            JObject? json = response.value != null ? JObject.Parse(response.value) : new JObject();

            if (attributes.Count == 0)
                return json;

            var responses = requestHandler.ProcessRequests(attributes);
            // Each processed request writes its value under its own key, replacing any value the
            // collector produced for that key, and a null value becomes JSON null. For example,
            // collected {"a":1} plus request "a" returning 2 gives {"a":2}.
            foreach (var payload in responses)
                json[payload.Key] = payload.Value.GetValue() is { } value ? JToken.FromObject(value) : null;

            return json;
        }

        private static Dictionary<string, XTSResponse> GetSignatureErrorResponses(XTSResponse signatureCheckResponse, List<Request> requests)
        {
            // Requests with the same key collapse into one entry, which does no harm because every
            // entry holds the same response.
            Dictionary<string, XTSResponse> ret = [];
            foreach (Request r in requests)
                ret[r.key] = signatureCheckResponse;

            return ret;
        }

        private void ProcessSchema()
        {
            // The schema is built only when data validation is on or at least one plugin is
            // registered.
            if (xtsApp.EnableDataValidation || xtsApp.Plugins.Count > 0)
                xtsApp.SetSchema(schemaBuilder.BuildJson());
        }

        private void TryInvokingOnConnection(string name)
        {
            // These wrappers run through an un-awaited Task.Run, so catching and logging here is
            // the only place their exceptions get recorded.
            try
            {
                iFeature.OnConnected(name);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error invoking OnConnection for {Name}", name);
            }
        }

        private void TryInvokingOnDisconnection(string name)
        {
            try
            {
                iFeature.OnDisconnected(name);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error invoking OnDisconnection for {Name}", name);
            }
        }

        private void TryInvokingOnMessageReceived(string name, string message)
        {
            try
            {
                iFeature.OnMessageReceived(name, message);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error invoking OnMessageReceived for {Name} with message: {Msg}", name, message);
            }
        }
    }
}
