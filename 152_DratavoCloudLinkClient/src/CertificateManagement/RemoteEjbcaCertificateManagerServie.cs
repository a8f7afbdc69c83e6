/*
 * Forwards certificate-authority management calls over an ITransportService, naming each remote
 * operation from a lambda over IRemoteEjbcaManagerService. Each supported operation goes through
 * GetResponse, which rejects a null request, sends it, and returns the response or throws the
 * exception carried back by the transport. The instance remembers the last request given to
 * CreateEjbcaCertificationAuthorityManager. If a later call fails with exception data holding the
 * key "ConfigurationRequired", that request is sent again and the call is retried once. The
 * recovery path works only after CreateEjbcaCertificationAuthorityManager has been called on this
 * same instance.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Dratavo.CloudLink.Abstractions.Abstractions.LegacyContracts.CertificateManagement.Requests;
using Dratavo.CloudLink.Abstractions;
using Dratavo.CloudLink.Abstractions.CertificateManagement;
using Dratavo.CloudLink.Abstractions.Data;
using Dratavo.CloudLink.Abstractions.LegacyContracts;
using Dratavo.CloudLink.Abstractions.LegacyContracts.CertificateManagement.Requests;
using Dratavo.CloudLink.Abstractions.LegacyContracts.CertificateManagement.Responses;
using Dratavo.CloudLink.Abstractions.Transport;

namespace Dratavo.CloudLink.Client.CertificateManagement
{
    /// <summary>
    /// The client model for the <see cref="IRemoteEjbcaManagerService"/>.
    /// </summary>
    public class RemoteEjbcaCertificateManagerServie : IRemoteEjbcaManagerService, IRemoteAdcsManager
    {
        readonly ITransportService _transport;

        /// <summary>
        /// Null until CreateEjbcaCertificationAuthorityManager runs, then overwritten by each call
        /// to it; GetResponse reads it to resend setup after a "ConfigurationRequired" failure.
        /// </summary>
        CreateEjbCaEstCertificationAuthorityManagerRequest createEjbcaCertificationAuthorityManagerRequest;
        public RemoteEjbcaCertificateManagerServie(ITransportService transport)
        {
            _transport = transport ?? throw new ArgumentNullException(nameof(transport));
        }

        public Guid CreateEjbcaCertificationAuthorityManager(CreateEjbCaEstCertificationAuthorityManagerRequest request)
        {
            // Stored before sending, so even a failed create call can be replayed: if it returns
            // "ConfigurationRequired", GetResponse resends this same request and then retries it.
            createEjbcaCertificationAuthorityManagerRequest = request;
            // AnyNode is passed explicitly, though it equals GetResponse's default delivery type.
            return GetResponse<CreateEjbCaEstCertificationAuthorityManagerRequest, Guid>(request, ds => ds.CreateEjbcaCertificationAuthorityManager,
                RequestDeliveryType.AnyNode);
        }

        public List<CertificateResponse> GetCACertificates(RoutableRequest request)
        {
            return GetResponse<RoutableRequest, List<CertificateResponse>>(request, ds => ds.GetCACertificates);
        }

        public CertificateResponse GetCertificate(GetCertificateRequest request)
        {
            return GetResponse<GetCertificateRequest, CertificateResponse>(request, ds => ds.GetCertificate);
        }

        public CertificateResponse GetCertificateChainUsingBinaryCsr(CertificateChainUsingBinaryCsrRequest request)
        {
            // This client carries no remote form of this operation, so callers always get
            // NotSupportedException; the same holds for the other members that throw below.
            throw new NotSupportedException();
        }

        public CertificateResponse GetCertificateChainUsingCsr(CertificateChainUsingCsrRequest request)
        {
            throw new NotSupportedException();
        }

        public StringValueResponse GetScepFingerprint(RoutableRequest request)
        {
            throw new NotSupportedException();
        }

        public StringValueResponse GetScepPasswordChallenge(RoutableRequest request)
        {
            throw new NotSupportedException();
        }

        public VoidResponse RevokeCertificate(RevokeCertificateRequest request)
        {
            throw new NotSupportedException();
        }

        public bool TestConnection(RoutableRequest request)
        {
            return GetResponse<RoutableRequest, bool>(request, ds => ds.TestConnection);
        }

        public bool TestConnection(TestConnectionServiceRequest request)
        {
            return GetResponse<TestConnectionServiceRequest, bool>(request, ds => ds.TestConnection);
        }

        private TResponse GetResponse<TRequest, TResponse>(TRequest request,
            Expression<Func<IRemoteEjbcaManagerService, Func<TRequest, TResponse>>> expression,
            RequestDeliveryType requestDeliveryType = RequestDeliveryType.AnyNode)
        {
            // Checked before any transport call, so a null request never reaches the wire.
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            var transportResponse =
                _transport.RequestResponse<TRequest, TResponse>(RemoteAction.GetName(expression), request,
                    requestDeliveryType);

            if (transportResponse?.Exception != null)
            {
                // Recovery needs both the marker key in the exception data and a stored setup
                // request; without either, the original exception is rethrown below.
                if (transportResponse.Exception.Data != null && transportResponse.Exception.Data.Contains("ConfigurationRequired")
                    && createEjbcaCertificationAuthorityManagerRequest != null)
                {
                    // The setup resend's response is not inspected, so an exception it carries
                    // does not stop the retry that follows.
                    _transport.RequestResponse<CreateEjbCaEstCertificationAuthorityManagerRequest, Guid>(
                    RemoteAction.GetName<IRemoteEjbcaManagerService, CreateEjbCaEstCertificationAuthorityManagerRequest, Guid>(ds => ds.CreateEjbcaCertificationAuthorityManager),
                    createEjbcaCertificationAuthorityManagerRequest, RequestDeliveryType.AnyNode);
                    // After resending the stored setup request, the call is retried once with the
                    // same arguments; any exception from that retry is rethrown to the caller.
                    var retryResponse =
                        _transport.RequestResponse<TRequest, TResponse>(RemoteAction.GetName(expression), request,
                            requestDeliveryType);
                    if (retryResponse?.Exception != null)
                        throw retryResponse.Exception;
                    return retryResponse.Response;
                }

                // Reached for failures without the "ConfigurationRequired" marker, or when no
                // setup request has been stored yet.
                throw transportResponse.Exception;
            }

            // A response without an exception is returned as is, whatever value it holds.
            return transportResponse.Response;
        }

    }
}
