/*
 * Sends CMX registration, data and floor-image requests through the transport, and replays the
 * last registration when the remote side says it needs configuration. AddCmx and
 * SetCmxInfoToBroadcast store the CmxInfo in a field that the shared GetResponse helper reads.
 * When a reply's exception has a "ConfigurationRequired" key in its Data and info is stored, the
 * helper resends AddCmx with that info and then retries the original request. So one of those two
 * methods must run before this recovery can happen.
 */
using Dratavo.CloudLink.Abstractions.CmxServices;
using Dratavo.CloudLink.Abstractions.Data;
using Dratavo.CloudLink.Abstractions.LegacyContracts.CmxServices.Requests;
using Dratavo.CloudLink.Abstractions.LegacyContracts.CmxServices.Responses;
using Dratavo.CloudLink.Abstractions.Transport;
using System;
using System.Linq.Expressions;

namespace Dratavo.CloudLink.Client.CmxServices
{
    /// <see cref="ICmxService"/>
    public sealed class CmxService : ICmxService
    {

        private readonly ITransportService _transport;
        /// <summary>
        /// Holds the last info given to AddCmx or SetCmxInfoToBroadcast. While it is null,
        /// GetResponse skips the recovery path and throws the exception from the first reply.
        /// </summary>
        private CmxInfo cmxInfo;

        /// <summary>
        /// Initializes a new instance of the <see cref="CmxService"/> class.
        /// </summary>
        /// <param name="transport">The transport.</param>
        public CmxService(ITransportService transport)
        {
            _transport = transport ?? throw new ArgumentNullException(nameof(transport));
        }

        public AddCmxResponse AddCmx(CmxInfo request)
        {
            // The info is stored before the call, so it is still there for later recovery even if
            // this registration fails.
            cmxInfo = request;
            return GetResponse<CmxInfo, AddCmxResponse>(request, cs => cs.AddCmx, RequestDeliveryType.AnyNode);
        }

        public void SetCmxInfoToBroadcast(CmxInfo request)
        {
            cmxInfo = request;
        }

        public CmxResponse GetData(CmxRequest cmxRequest)
        {
            return GetResponse<CmxRequest, CmxResponse>(cmxRequest, cs => cs.GetData, RequestDeliveryType.AnyNode);
        }

        public CmxFloorImageResponse GetFloorImage(CmxRequest cmxRequest)
        {
            return GetResponse<CmxRequest, CmxFloorImageResponse>(cmxRequest, cs => cs.GetFloorImage, RequestDeliveryType.AnyNode);
        }

        private TResponse GetResponse<TRequest, TResponse>(
            TRequest request,
            Expression<Func<ICmxService, Func<TRequest,TResponse>>> expression,
            RequestDeliveryType requestDeliveryType = RequestDeliveryType.AnyNode)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            var response = _transport.RequestResponse<TRequest, TResponse>(
                RemoteAction.GetName(expression), request, requestDeliveryType);
            
            if (response?.Exception != null)
            {
                // Contains checks the keys of the exception's Data dictionary, not its message.
                // All three conditions must hold, or the original exception is thrown below.
                if (cmxInfo != null && response.Exception.Data != null && response.Exception.Data.Contains(@"ConfigurationRequired"))
                {
                    Expression<Func<ICmxService, Func<CmxInfo, AddCmxResponse>>> ds = cs => cs.AddCmx;
                    var requestName = RemoteAction.GetName(ds);
                    // The reply to this re-registration is thrown away. Only the retried call
                    // decides whether an exception reaches the caller.
                    _transport.RequestResponse<CmxInfo, AddCmxResponse>(requestName, cmxInfo, RequestDeliveryType.AnyNode);
                    // Retries the original call once with the same action and delivery type; any
                    // further exception is thrown to the caller.
                    response = _transport.RequestResponse<TRequest, TResponse>(
                        RemoteAction.GetName(expression), request, requestDeliveryType);
                    if (response?.Exception != null)
                    {
                        throw response.Exception;
                    }
                    return response.Response;
                }
                // A reply exception without the configuration key, or one that arrives before any
                // info is stored, goes straight to the caller.
                throw response.Exception;
            }
            return response.Response;
        }

    }
}
