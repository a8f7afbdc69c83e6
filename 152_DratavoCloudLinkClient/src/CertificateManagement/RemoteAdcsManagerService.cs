/*
 * Forwards ADCS certificate-authority operations to a remote node over an ITransportService
 * instead of running them locally. Each public method names its matching interface member through
 * a lambda and passes it, with the request and AnyNode delivery, to the shared GetResponse helper.
 * GetResponse sends the request and returns the response, or throws the exception the transport
 * reported. The last create request is kept in a field. When a failure carries a
 * ConfigurationRequired entry in its exception Data, the helper replays that create request and
 * then retries the original call once.
 */
using System;
using System.Linq.Expressions;
using Dratavo.CloudLink.Abstractions.Abstractions.LegacyContracts.CertificateManagement.Requests;
using Dratavo.CloudLink.Abstractions;
using Dratavo.CloudLink.Abstractions.CertificateManagement;
using Dratavo.CloudLink.Abstractions.Data;
using Dratavo.CloudLink.Abstractions.LegacyContracts.CertificateManagement.Requests;
using Dratavo.CloudLink.Abstractions.LegacyContracts.CertificateManagement.Responses;
using Dratavo.CloudLink.Abstractions.LegacyContracts;
using Dratavo.CloudLink.Abstractions.Transport;

namespace Dratavo.CloudLink.Client.CertificateManagement
{
    public class RemoteAdcsManagerService : IRemoteAdcsManagerService
    {
        private readonly ITransportService _transport;
        /// <summary>
        /// Holds the most recent request passed to CreateAdcsCertificationAuthorityManager and is
        /// shared by all calls on this instance. It stays null until that method runs, and while it
        /// is null no replay is attempted; each later create call replaces it.
        /// </summary>
        private CreateAdcsCertificationAuthorityManagerRequest createAdcsCertificationAuthorityManagerRequest;
        #region Constructors

        public RemoteAdcsManagerService(ITransportService transport)
        {
            _transport = transport ?? throw new ArgumentNullException(nameof(transport));
        }

        #endregion

        #region Implementation of IRemoteAdcsManagerService

        public Guid CreateAdcsCertificationAuthorityManager(CreateAdcsCertificationAuthorityManagerRequest request)
        {
            // Stored before sending, so the request is remembered even if this create call itself
            // fails.
            createAdcsCertificationAuthorityManagerRequest = request;
            return GetResponse<CreateAdcsCertificationAuthorityManagerRequest, Guid>(request, ds => ds.CreateAdcsCertificationAuthorityManager, RequestDeliveryType.AnyNode);
        }

        public CertificateResponse GetCertificate(GetCertificateRequest request)
        {
            return GetResponse<GetCertificateRequest, CertificateResponse>(request, ds => ds.GetCertificate, RequestDeliveryType.AnyNode);
        }

        public VoidResponse RevokeCertificate(RevokeCertificateRequest request)
        {
            return GetResponse<RevokeCertificateRequest, VoidResponse>(request, ds => ds.RevokeCertificate, RequestDeliveryType.AnyNode);
        }

        public bool TestConnection(RoutableRequest request)
        {
            return GetResponse<RoutableRequest, bool>(request, ds => ds.TestConnection, RequestDeliveryType.AnyNode);
        }

        /// <summary>
        /// Both overloads use the same member name; the lambda's target type
        /// Func&lt;TestConnectionServiceRequest, bool&gt; makes the compiler pick the overload
        /// whose parameter matches.
        /// </summary>
        public bool TestConnection(TestConnectionServiceRequest request)
        {
            return GetResponse<TestConnectionServiceRequest, bool>(request, ds => ds.TestConnection, RequestDeliveryType.AnyNode);
        }

        public StringValueResponse GetScepPasswordChallenge(RoutableRequest request)
        {
            return GetResponse<RoutableRequest, StringValueResponse>(request, ds => ds.GetScepPasswordChallenge, RequestDeliveryType.AnyNode);
        }

        public StringValueResponse GetScepFingerprint(RoutableRequest request)
        {
            return GetResponse<RoutableRequest, StringValueResponse>(request, ds => ds.GetScepFingerprint, RequestDeliveryType.AnyNode);
        }

        public CertificateResponse GetCertificateChainUsingCsr(CertificateChainUsingCsrRequest request)
        {
            return GetResponse<CertificateChainUsingCsrRequest, CertificateResponse>(request, ds => ds.GetCertificateChainUsingCsr, RequestDeliveryType.AnyNode);
        }

        public CertificateResponse GetCertificateChainUsingBinaryCsr(CertificateChainUsingBinaryCsrRequest request)
        {
            return GetResponse<CertificateChainUsingBinaryCsrRequest, CertificateResponse>(request, ds => ds.GetCertificateChainUsingBinaryCsr, RequestDeliveryType.AnyNode);
        }

        #endregion

        #region Methods
        /// <summary>
        /// Null requests are rejected before any transport call. The expression is never compiled
        /// or invoked here; it is only passed to RemoteAction.GetName, and the result is the action
        /// name sent with the request.
        /// </summary>
        private TResponse GetResponse<TRequest, TResponse>(TRequest request, Expression<Func<IRemoteAdcsManagerService, Func<TRequest, TResponse>>> expression, RequestDeliveryType requestDeliveryType = RequestDeliveryType.AnyNode)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            var transportResponse = _transport.RequestResponse<TRequest, TResponse>(RemoteAction.GetName(expression), request, requestDeliveryType);
            if (transportResponse?.Exception != null)
            {
                // Recovery needs all three conditions: Data is present, it has the
                // ConfigurationRequired key, and a create request has been remembered. Otherwise
                // the original exception is thrown below. The result of the replayed create call
                // is assigned to a discard, so its response and any exception it carries are not
                // checked.
                if (transportResponse.Exception.Data != null && transportResponse.Exception.Data.Contains("ConfigurationRequired") && createAdcsCertificationAuthorityManagerRequest != null)
                {
                    // The call is retried once; if it fails again, that exception is thrown.
                    _ = _transport.RequestResponse<CreateAdcsCertificationAuthorityManagerRequest, Guid>(RemoteAction.GetName<IRemoteAdcsManagerService, CreateAdcsCertificationAuthorityManagerRequest, Guid>(ds => ds.CreateAdcsCertificationAuthorityManager), createAdcsCertificationAuthorityManagerRequest, RequestDeliveryType.AnyNode);

                    // Single retry after configuration is restored
                    var retryResponse = _transport.RequestResponse<TRequest, TResponse>(RemoteAction.GetName(expression), request, requestDeliveryType);
                    if (retryResponse?.Exception != null)
                    {
                        throw retryResponse.Exception;
                    }

                    return retryResponse.Response;
                }

                // Reached for any other failure, and for ConfigurationRequired when no create call
                // has been made on this instance.
                throw transportResponse.Exception;
            }

            return transportResponse.Response;
        }
        #endregion
    }
}
