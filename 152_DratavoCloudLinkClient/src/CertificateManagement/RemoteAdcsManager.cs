/*
 * Forwards certificate-authority operations (fetching, revoking and chaining certificates, SCEP
 * data, connection tests) to the cloud side through one shared transport. Each public method hands
 * its request to GetResponse together with a lambda naming the matching IRemoteAdcsManager member.
 * GetResponse rejects a null request, derives the remote action name from that lambda with
 * RemoteAction.GetName, and returns the Response of the transport's reply. Every method here keeps
 * the default AnyNode delivery, and the transport set at construction is the only state.
 */
using System;

using Dratavo.CloudLink.Abstractions.Abstractions.LegacyContracts.CertificateManagement.Requests;
using Dratavo.CloudLink.Abstractions;
using Dratavo.CloudLink.Abstractions.CertificateManagement;
using Dratavo.CloudLink.Abstractions.LegacyContracts;
using Dratavo.CloudLink.Abstractions.LegacyContracts.CertificateManagement.Responses;
using Dratavo.CloudLink.Abstractions.LegacyContracts.CertificateManagement.Requests;
using Dratavo.CloudLink.Abstractions.Data;
using Dratavo.CloudLink.Abstractions.Transport;

namespace Dratavo.CloudLink.Client.CertificateManagement
{
    /// <inheritdoc />
    public sealed class RemoteAdcsManager : IRemoteAdcsManager
    {
        private readonly ITransportService _transport;

        /// <summary>
        /// Initializes a new instance of the <see cref="RemoteAdcsManager"/> class.
        /// </summary>
        /// <param name="transport">The <see cref="ITransportService" /> allowing to request responses from the cloud side.</param>
        public RemoteAdcsManager(ITransportService transport)
        {
            // Rejecting a null transport here means a bad setup fails when the object is built,
            // not on its first remote call.
            _transport = transport ?? throw new ArgumentNullException(nameof(transport));
        }

        /// <inheritdoc/>
        public CertificateResponse GetCertificate(GetCertificateRequest request)
        {
            // The lambda goes to GetResponse as an expression tree, and RemoteAction.GetName
            // derives the remote action name from it, so the member it names decides which cloud
            // operation is requested.
            return GetResponse<GetCertificateRequest, CertificateResponse>(request, ds => ds.GetCertificate);
        }

        /// <inheritdoc/>
        public VoidResponse RevokeCertificate(RevokeCertificateRequest request)
        {
            return GetResponse<RevokeCertificateRequest, VoidResponse>(request, ds => ds.RevokeCertificate);
        }

        /// <inheritdoc/>
        public bool TestConnection(RoutableRequest request)
        {
            // The same lambda form works for a bool result; the type arguments are given because
            // TResponse cannot be inferred from a method group.
            return GetResponse<RoutableRequest, bool>(request, ds => ds.TestConnection);
        }

        /// <inheritdoc/>
        public bool TestConnection(TestConnectionServiceRequest request)
        {
            // The delegate type Func<TestConnectionServiceRequest, bool> is what picks this
            // TestConnection overload out of the two in the expression.
            return GetResponse<TestConnectionServiceRequest, bool>(request, ds => ds.TestConnection);
        }

        /// <inheritdoc/>
        public StringValueResponse GetScepPasswordChallenge(RoutableRequest request)
        {
            return GetResponse<RoutableRequest, StringValueResponse>(request, ds => ds.GetScepPasswordChallenge);
        }

        /// <inheritdoc/>
        public StringValueResponse GetScepFingerprint(RoutableRequest request)
        {
            return GetResponse<RoutableRequest, StringValueResponse>(request, ds => ds.GetScepFingerprint);
        }

        /// <inheritdoc/>
        public CertificateResponse GetCertificateChainUsingCsr(CertificateChainUsingCsrRequest request)
        {
            return GetResponse<CertificateChainUsingCsrRequest, CertificateResponse>(request, ds => ds.GetCertificateChainUsingCsr);
        }

        /// <inheritdoc/>
        public CertificateResponse GetCertificateChainUsingBinaryCsr(CertificateChainUsingBinaryCsrRequest request)
        {
            return GetResponse<CertificateChainUsingBinaryCsrRequest, CertificateResponse>(request, ds => ds.GetCertificateChainUsingBinaryCsr);
        }

        /// <summary>
        /// Generic path shared by every public method; TRequest and TResponse become the
        /// transport's type arguments, and the optional delivery type defaults to AnyNode.
        /// </summary>
        private TResponse GetResponse<TRequest, TResponse>(
            TRequest request,
            System.Linq.Expressions.Expression<Func<IRemoteAdcsManager, Func<TRequest, TResponse>>> expression,
            RequestDeliveryType requestDeliveryType = RequestDeliveryType.AnyNode)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // Only the Response part of the transport's reply is returned to the caller.
            return _transport.RequestResponse<TRequest, TResponse>(RemoteAction.GetName(expression), request, requestDeliveryType).Response;
        }
    }
}
