/*
 * Carries the certificate, certificate-template and CA-template ids for a deploy action.
 */
using Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;

namespace Dratavo.Connect.ManagementServer.Services.Certificate;

public record DeployCertificatesListBagItem
    (
        IEnumerable<int> CertificatesIds,
        int? CertTemplateId,
        int? CaTemplateId
    ) : IActionContextBagItem;
