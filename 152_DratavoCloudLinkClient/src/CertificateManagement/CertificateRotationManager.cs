/*
 * Forwards certificate exchange and agent certificate deletion requests to the remote side through
 * the injected transport service. Each public method passes its request and a lambda that names
 * the matching interface method to one generic helper. The helper rejects a null request, turns
 * the lambda into an action name with RemoteAction.GetName, and returns the Response from the
 * transport reply.
 */
using Dratavo.CloudLink.Abstractions;
using Dratavo.CloudLink.Abstractions.CertificateManagement;
using Dratavo.CloudLink.Abstractions.Data;
using Dratavo.CloudLink.Abstractions.Transport;
using System;
using System.Linq.Expressions;

namespace Dratavo.CloudLink.Client.CertificateManagement
{
    /// <see cref="ICertificateRotationManager"/>
    public class CertificateRotationManager : ICertificateRotationManager
    {
        private readonly ITransportService _transport;

        /// <summary>
        /// Initializes a new instance of the <see cref="CertificateRotationManager"/> class.
        /// </summary>
        /// <param name="transport">The transport.</param>
        public CertificateRotationManager(ITransportService transport)
        {
            _transport = transport ?? throw new ArgumentNullException(nameof(transport));
        }

        public CertificateExchangeResponse ExchangeClientCertificates(CertificateExchangeRequest request)
        {
            return GetResponse<CertificateExchangeRequest, CertificateExchangeResponse>(
                request, ds => ds.ExchangeClientCertificates);
        }

        public VoidResponse DeleteCloudLinkAgentCertificate(CloudLinkAgentCertificateDeletionRequest request)
        {
            return GetResponse<CloudLinkAgentCertificateDeletionRequest, VoidResponse>(request, ds => ds.DeleteCloudLinkAgentCertificate);
        }

        /// <summary>
        /// The expression is never compiled or invoked here. It only gives RemoteAction.GetName the
        /// action to call. Both public methods keep the default AnyNode delivery.
        /// </summary>
        private TResponse GetResponse<TRequest, TResponse>(
            TRequest request,
            Expression<Func<ICertificateRotationManager, Func<TRequest, TResponse>>> expression,
            RequestDeliveryType requestDeliveryType = RequestDeliveryType.AnyNode)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }
            // The reply's Exception is not read here, so only the Response value reaches the
            // caller.
            return _transport.RequestResponse<TRequest, TResponse>(RemoteAction.GetName(expression), request, requestDeliveryType).Response;
        }
    }
}
