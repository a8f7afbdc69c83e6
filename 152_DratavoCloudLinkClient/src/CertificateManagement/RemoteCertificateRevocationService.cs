/*
 * Forwards certificate revocation status checks to a remote node over an ITransportService.
 * CheckRevocationStatus names its interface member through a lambda and hands it, with the
 * request, to GetResponse. GetResponse sends the request with AnyNode delivery and returns the
 * response, or throws the exception the transport reported. There is no retry or replay path, so
 * every failure reaches the caller on the first attempt.
 */
using System;
using Dratavo.CloudLink.Abstractions.CertificateManagement;
using Dratavo.CloudLink.Abstractions.Data;
using Dratavo.CloudLink.Abstractions.LegacyContracts.CertificateManagement.Requests;
using Dratavo.CloudLink.Abstractions.LegacyContracts.CertificateManagement.Responses;
using Dratavo.CloudLink.Abstractions.Transport;

namespace Dratavo.CloudLink.Client.CertificateManagement
{
    /// <summary>
    /// Retrieves information about the CRL status of certificates from the ADCS server which runs the CloudLink RegistrationAuthority module.
    /// </summary>
    public class RemoteCertificateRevocationService : ICertificateRevocationCheckerService
    {
        private readonly ITransportService _transport;
        #region Constructors

        public RemoteCertificateRevocationService(ITransportService transportService)
        {
            _transport = transportService ?? throw new ArgumentNullException(nameof(transportService));
        }
        #endregion

        #region Implementation of ICertificateRevocationCheckerService

        /// <summary>
        /// Check the revocation status of a certificate
        /// </summary>
        /// <param name="certificateRevocationStatusCheckRequest">Certificate revocation status check request parameters</param>
        /// <returns>Returns revocation information about the requested certificate</returns>
        public CertificateRevocationStatusCheckResponse CheckRevocationStatus(CertificateRevocationStatusCheckRequest certificateRevocationStatusCheckRequest)
        {
            // No delivery type is passed, so the AnyNode default of GetResponse applies.
            return GetResponse<CertificateRevocationStatusCheckRequest, CertificateRevocationStatusCheckResponse>(certificateRevocationStatusCheckRequest, ds => ds.CheckRevocationStatus);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Rejects a null request before contacting the transport. When the transport reports an
        /// exception, that same exception object is thrown to the caller with no retry.
        /// </summary>
        private TResponse GetResponse<TRequest, TResponse>(TRequest request, System.Linq.Expressions.Expression<Func<ICertificateRevocationCheckerService, Func<TRequest, TResponse>>> expression, RequestDeliveryType requestDeliveryType = RequestDeliveryType.AnyNode)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // The expression is not executed locally; it only serves as input to
            // RemoteAction.GetName, which produces the action name for the transport.
            var transportResponse = _transport.RequestResponse<TRequest, TResponse>(RemoteAction.GetName(expression), request, requestDeliveryType);

            if (transportResponse?.Exception != null)
            {
                throw transportResponse.Exception;
            }

            return transportResponse.Response;
        }

        #endregion
    }
}
