/*
 * Registers the certificate-management operations on a BrokerServerActions instance with one
 * AddAction call per operation. Each call names a service interface, a request type and a response
 * type, then passes two lambdas: one selects the service's method group and the other calls it
 * with the request. The operations cover ADCS and EJBCA certification-authority services, client
 * certificate exchange, agent certificate deletion and updates, and revocation status checks.
 */
using Dratavo.CloudLinkAgent.NetCore.Setup;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using Dratavo.CloudLink.Abstractions;
using Dratavo.CloudLink.Abstractions.Abstractions.LegacyContracts.CertificateManagement.Requests;
using Dratavo.CloudLink.Abstractions.CertificateManagement;
using Dratavo.CloudLink.Abstractions.Data;
using Dratavo.CloudLink.Abstractions.LegacyContracts;
using Dratavo.CloudLink.Abstractions.LegacyContracts.CertificateManagement.Requests;
using Dratavo.CloudLink.Abstractions.LegacyContracts.CertificateManagement.Responses;

namespace Dratavo.CloudLink.Server.CertificateManagement
{
    [ExcludeFromCodeCoverage]
    public static class BrokerServerActionsExtension
    {
        /// <summary>
        /// Changes the given instance in place through repeated AddAction calls and returns that
        /// same instance, so it can be chained with other registration extensions.
        /// </summary>
        public static BrokerServerActions AddCertificateManagementRemoteActions(
            this BrokerServerActions actions)
        {
            // Both create-manager actions return a Guid rather than a response object, unlike most
            // actions below.
            actions.AddAction<IRemoteAdcsManagerService, CreateAdcsCertificationAuthorityManagerRequest, Guid>(
                rm => rm.CreateAdcsCertificationAuthorityManager,
                (rm, r) => rm.CreateAdcsCertificationAuthorityManager(r));

            actions.AddAction<IRemoteEjbcaManagerService, CreateEjbCaEstCertificationAuthorityManagerRequest, Guid>(
                rm => rm.CreateEjbcaCertificationAuthorityManager,
                (rm, r) => rm.CreateEjbcaCertificationAuthorityManager(r));

            // The EJBCA and ADCS GetCertificate registrations share the same request and response
            // types and method name; only the service type argument tells them apart.
            actions.AddAction<IRemoteEjbcaManagerService, GetCertificateRequest, CertificateResponse>(
                rm => rm.GetCertificate,
                (rm, r) => rm.GetCertificate(r));

            // This action and the next both take a plain RoutableRequest on the EJBCA service but
            // return different types.
            actions.AddAction<IRemoteEjbcaManagerService, RoutableRequest, List<CertificateResponse>>(
                rm => rm.GetCACertificates,
                (rm, r) => rm.GetCACertificates(r));

            actions.AddAction<IRemoteEjbcaManagerService, RoutableRequest, bool>(
                rm => rm.TestConnection,
                (rm, r) => rm.TestConnection(r));

            actions.AddAction<IRemoteAdcsManagerService, GetCertificateRequest, CertificateResponse>(
                rm => rm.GetCertificate,
                (rm, r) => rm.GetCertificate(r));

            actions.AddAction<IRemoteAdcsManagerService, RevokeCertificateRequest, VoidResponse>(
                rm => rm.RevokeCertificate,
                (rm, r) => rm.RevokeCertificate(r));

            // ADCS TestConnection takes a TestConnectionServiceRequest, while the EJBCA version
            // takes a RoutableRequest; both return bool.
            actions.AddAction<IRemoteAdcsManagerService, TestConnectionServiceRequest, bool>(
                rm => rm.TestConnection,
                (rm, r) => rm.TestConnection(r));

            // The two SCEP actions have identical type arguments and differ only in the method
            // that is selected and called.
            actions.AddAction<
                IRemoteAdcsManagerService,
                RoutableRequest,
                StringValueResponse>(
                rm => rm.GetScepPasswordChallenge,
                (rm, r) => rm.GetScepPasswordChallenge(r));

            actions.AddAction<
                IRemoteAdcsManagerService,
                RoutableRequest,
                StringValueResponse>(
                rm => rm.GetScepFingerprint,
                (rm, r) => rm.GetScepFingerprint(r));

            actions.AddAction<IRemoteAdcsManagerService, CertificateChainUsingCsrRequest, CertificateResponse>(
                rm => rm.GetCertificateChainUsingCsr,
                (rm, r) => rm.GetCertificateChainUsingCsr(r));

            actions.AddAction<IRemoteAdcsManagerService, CertificateChainUsingBinaryCsrRequest, CertificateResponse>(
                rm => rm.GetCertificateChainUsingBinaryCsr,
                (rm, r) => rm.GetCertificateChainUsingBinaryCsr(r));

            actions.AddAction<ICertificateRotationManager, CertificateExchangeRequest, CertificateExchangeResponse>(
                rm => rm.ExchangeClientCertificates,
                (rm, r) => rm.ExchangeClientCertificates(r));

            actions.AddAction<ICertificateRotationManager, CloudLinkAgentCertificateDeletionRequest, VoidResponse>(
                rm => rm.DeleteCloudLinkAgentCertificate,
                (rm, r) => rm.DeleteCloudLinkAgentCertificate(r));

            // The request here is a string-keyed dictionary of
            // CloudLinkAgentConfigurationCertificates rather than a dedicated request class.
            actions.AddAction<IClaCertificateRotationManager, IDictionary<string, CloudLinkAgentConfigurationCertificates>, VoidResponse>(
                rm => rm.UpdateClientCertificates,
                (rm, r) => rm.UpdateClientCertificates(r));

            actions.AddAction<ICertificateRevocationCheckerService, CertificateRevocationStatusCheckRequest, CertificateRevocationStatusCheckResponse>(
                rm => rm.CheckRevocationStatus,
                (rm, r) => rm.CheckRevocationStatus(r));

            return actions;
        }
    }
}
